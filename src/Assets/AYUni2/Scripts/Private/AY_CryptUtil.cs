using System;
using System.Security.Cryptography;

namespace RalbeVex.Private
{
    public static class AY_CryptUtil
    {
        /// <summary>
        /// Google Play receipt check: RSA-2048 PKCS#1 v1.5 signature with SHA1 over data,
        /// publicKey as X.509 SubjectPublicKeyInfo (DER). Any bad input fails the check.
        /// </summary>
        public static bool VerifySignature_2048_Bit_PKCS1_v1_5(byte[] data, byte[] signature, byte[] publicKey)
        {
            try
            {
                using (RSA rsa = RSA.Create())
                {
                    int bytesRead;
                    rsa.ImportSubjectPublicKeyInfo(publicKey, out bytesRead);
                    return rsa.KeySize == 2048 && rsa.VerifyData(data, signature, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
