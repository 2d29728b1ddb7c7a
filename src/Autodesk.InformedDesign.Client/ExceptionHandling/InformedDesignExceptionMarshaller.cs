using Autodesk.Http.Fluent.Implementation;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Autodesk.Extensions;

namespace Autodesk.InformedDesign.Client.ExceptionHandling;

/// <summary>
/// Base InformedDesign Exception marshaller that allows for a generic type to create an error and an exception.
/// </summary>
/// <typeparam name="TException">An exception type.</typeparam>
/// <typeparam name="TError">An error type</typeparam>
public abstract class BaseInformedDesignExceptionMarshaller<TException, TError>: IExceptionMarshaller
        where TException : FluentRestException
        where TError : class
{
    /// <inheritdoc />
    public async Task<FluentRestException> GetException(HttpResponseMessage http)
    {
        if (http == null)
            throw new ArgumentNullException(nameof(http));

        // Every failure while reading or parsing the body becomes a returned exception, so callers
        // always get a FluentRestException instead of a thrown parse error.
        try
        {
            if (http.Content == null)
            {
                return CreateException(http, "Response content is null");
            }

            string content = await http.Content.ReadAsStringAsync().ConfigureAwait(false);
            // Empty or whitespace-only bodies are reported by message and never handed to the
            // deserializer.
            if (string.IsNullOrWhiteSpace(content))
            {
                return CreateException(http, "No response body");
            }

            // Malformed JSON ends in the JsonReaderException handler; JSON that does not fit
            // TError ends in the JsonSerializationException handler.
            TError error = JsonConvert.DeserializeObject<TError>(content);
            return CreateException(error, http);
        }
        catch (JsonReaderException ex)
        {
            return CreateException(http, "Failed to parse JSON response body", ex);
        }
        catch (JsonSerializationException ex)
        {
            return CreateException(http, "Failed to deserialize response body to error type", ex);
        }
        catch (HttpRequestException ex)
        {
            return CreateException(http, "Failed to read HTTP response content", ex);
        }
        catch (Exception ex)
        {
            // This catch-all must stay last so the specific handlers above take precedence; any
            // other failure still yields an exception instead of propagating.
            return CreateException(http, "Failed to parse response body", ex);
        }
    }

    /// <summary>
    /// This is to create the strongly typed error message.
    /// </summary>
    /// <param name="error">The Error Type</param>
    /// <param name="http">HttpResponse message</param>
    /// <returns>The passed in type instantiated.</returns>
    protected abstract TException CreateException(TError error, HttpResponseMessage http);

    /// <summary>
    /// This is to create a message when for some reason you cannot deserialize into a strong type.
    /// </summary>
    /// <param name="http">HttpResponse message</param>
    /// <param name="message">Response Message.</param>
    /// <param name="innerException">Making a wrapper exception?</param>
    /// <returns>The passed in type instantiated.</returns>
    protected abstract TException CreateException(HttpResponseMessage http, string message, Exception? innerException = null);
}

/// <summary>
/// Basic exception marshaller type returned when the error is properly typed for this service framework.
/// </summary>
public class InformedDesignExceptionMarshaller : BaseInformedDesignExceptionMarshaller<InformedDesignException, InformedDesignError>
{
    /// <inheritdoc />
    protected override InformedDesignException CreateException(InformedDesignError error, HttpResponseMessage http)
    {
        return new InformedDesignException(error, http);
    }

    /// <inheritdoc />
    protected override InformedDesignException CreateException(HttpResponseMessage http, string message, Exception? innerException = null)
    {
        // The inner exception is passed only when there is one, so plain-message cases use the
        // two-argument constructor.
        return (innerException is null ? 
            new InformedDesignException(http, message) : 
            new InformedDesignException(http, message, innerException));
    }
}
