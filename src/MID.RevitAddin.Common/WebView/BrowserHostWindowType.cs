/*
 * Window kinds. GetWebAppUrl maps each one to its own configured endpoint and maps unknown values
 * to null.
 */
namespace MID.RevitAddin.Common.WebView
{
    public enum BrowserHostWindowType
    {
        Insert = 0,
        Edit = 1,
        VerifyFamily = 2,
        GenerateOutput = 3,
        ProductBrowser = 4,
        Details = 5,
        FamilyRules = 6,
        EditType = 7,
        ParameterStandards = 8
    }
}
