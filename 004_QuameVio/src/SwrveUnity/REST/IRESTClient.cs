using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Formatters.Binary;
using SwrveUnity.Helpers;

namespace SwrveUnity.REST
{
    /// <summary>
    /// Both calls return an IEnumerator that must be run as a Unity coroutine. Results arrive
    /// through the listener rather than as a return value, so code after starting the call cannot
    /// read the response.
    /// </summary>
    public interface IRESTClient
    {
        /// <summary>
        /// Perform a GET request.
        /// </summary>
        /// <param name="url">URL.</param>
        /// <param name="listener">Listener.</param>
        IEnumerator Get(string url, Action<RESTResponse> listener);

        /// <summary>
        /// Perform a POST request.
        /// </summary>
        /// <param name="url">URL.</param>
        /// <param name="encodedData">Data.</param>
        /// <param name="headers">Headers.</param>
        /// <param name="listener">Listener.</param>
        IEnumerator Post(string url, byte[] encodedData, Dictionary<string, string> headers, Action<RESTResponse> listener);
    }
}
