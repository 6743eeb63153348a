/*
 * Declares the contracts of an HTTP client: the request verbs, whether a response is read in full
 * or streamed, request content that is read as bytes or as a stream along with its length and
 * type, and a dispatcher that takes actions through Enqueue.
 */
using System;
using System.IO;

namespace CI.HttpClient
{
    public enum ContentReadAction
    {
        Multi = 0,
        ByteArray = 1,
        Stream = 2
    }

    public enum HttpAction
    {
        Delete = 0,
        Get = 1,
        Patch = 2,
        Post = 3,
        Put = 4
    }

    public enum HttpCompletionOption
    {
        AllResponseContent = 0,
        StreamResponseContent = 1
    }

    public interface IHttpContent
    {
        ContentReadAction ContentReadAction { get; }
        long GetContentLength();
        string GetContentType();
        byte[] ReadAsByteArray();
        Stream ReadAsStream();
    }
}

namespace CI.HttpClient.Core
{
    public interface IDispatcher
    {
        void Enqueue(Action action);
    }
}
