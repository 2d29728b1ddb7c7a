/*
 * Make stores a request type with its data, Take returns the type, and GetRequestDataItem reads
 * items by key.
 */
using System.Collections.Generic;

namespace MID.RevitAddin.Common.IdlingEvent
{
    public interface IRequest
    {
        RequestType Take();

        void Make(RequestType requestType, Dictionary<string, object> requestData);

        T GetRequestDataItem<T>(string key);
    }
}
