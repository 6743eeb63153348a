/*
 * Installs a process-wide server certificate check for .NET web requests when the component wakes.
 * The callback rejects a certificate at once on a host name mismatch or when none was supplied.
 * For any other reported policy error, it rebuilds the chain with online revocation checking
 * across the whole chain and fails if a rebuild fails.
 */
using System;
using UnityEngine;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

public class SSLCertificateValidation : MonoBehaviour {

    void Awake()
    {
        // Assigning here replaces any earlier callback, so the last component to wake decides how
        // certificates are validated.
        System.Net.ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(MyRemoteCertificateValidationCallback);
    }

    public bool MyRemoteCertificateValidationCallback(System.Object sender,
        X509Certificate certificate,
        X509Chain chain,
        System.Net.Security.SslPolicyErrors sslPolicyErrors)
    {
        bool isOk = true;
        if ((sslPolicyErrors & (SslPolicyErrors.RemoteCertificateNameMismatch | SslPolicyErrors.RemoteCertificateNotAvailable)) != SslPolicyErrors.None)
        {
            return false;
        }
        // If there are errors in the certificate chain,
        // look at each error to determine the cause.
        if (sslPolicyErrors != SslPolicyErrors.None)
        {
            // Entries with RevocationStatusUnknown are skipped, so a chain whose only problems are
            // unknown revocation is accepted. Every other entry triggers its own rebuild, allowing
            // up to one minute to fetch revocation data.
            for (int i = 0; i < chain.ChainStatus.Length; i++)
            {
                if (chain.ChainStatus[i].Status != X509ChainStatusFlags.RevocationStatusUnknown)
                {
                    chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                    chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan(0, 1, 0);
                    chain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreEndRevocationUnknown
                        | X509VerificationFlags.IgnoreCertificateAuthorityRevocationUnknown
                        | X509VerificationFlags.IgnoreRootRevocationUnknown;
                    bool chainIsValid = chain.Build((X509Certificate2)certificate);
                    if (!chainIsValid)
                    {
                        isOk = false;
                    }
                }
            }
        }
        return isOk;
    }

}
