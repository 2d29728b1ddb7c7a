/*
 * Holds one pending request. Make publishes a type along with a copy of its data, and Take
 * atomically returns that type while resetting the slot to None, so each request is taken at most
 * once. A second Make before a Take overwrites the first.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace MID.RevitAddin.Common.IdlingEvent
{
    public class Request : IRequest
    {
        private ConcurrentDictionary<string, object> requestData = new ConcurrentDictionary<string, object>();
        private int requestType = (int)RequestType.None;

        public RequestType Take()
        {
            return (RequestType)Interlocked.Exchange(ref requestType, (int)RequestType.None);
        }

        public void Make(RequestType requestType, Dictionary<string, object> requestData)
        {
            // The data is copied in before the type is published, and a null dictionary makes the
            // constructor throw.
            this.requestData = new ConcurrentDictionary<string, object>(requestData);
            Interlocked.Exchange(ref this.requestType, (int)requestType);
        }

        public T GetRequestDataItem<T>(string key)
        {
            if (requestData.TryGetValue(key, out object value))
            {
                // A stored value of another type throws InvalidCastException, while a missing key
                // returns default.
                return (T)value;
            }
            else
            {
                return default;
            }
        }
    }
}
