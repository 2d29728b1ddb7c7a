/*
 * Builds the V1 or V2 bridge object around a given core, pairing it with a newly constructed
 * JavaScriptApiCommon. A null core returns null instead of throwing, so callers must check the
 * result before using it.
 */
using System;
using MID.RevitAddin.Common.WebView.Common;

namespace MID.RevitAddin.Common.WebView
{
    public static class JavaScriptApiFactory
    {
        [Obsolete]
        public static V1.IJavaScriptApi CreateJavaScriptApiV1(V1.IRevitAddinCore revitAddinCore)
        {
            if (revitAddinCore == null)
            {
                return null;
            }

            return new V1.JavaScriptApi(revitAddinCore, new JavaScriptApiCommon());
        }

        public static V2.IJavaScriptApi CreateJavaScriptApiV2(V2.IRevitAddinCore revitAddinCore)
        {
            if (revitAddinCore == null)
            {
                return null;
            }

            return new V2.JavaScriptApi(revitAddinCore, new JavaScriptApiCommon());
        }
    }
}
