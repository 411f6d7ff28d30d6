/*
 * Encrypts and decrypts a password with Windows DPAPI (ProtectedData) at machine scope, using the
 * MD5 hash of the login as extra entropy. The stored text therefore decrypts only on the same
 * machine and with the same login. Encrypted results are returned as Base64 strings.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace CalteVikAdmin.Classes
{
	class Protect
	{
		private string login;
		private string password;

        public Protect(string l, string p)
        {
            login = l;
            password = p;
        }


        private byte[] GetEntropy(string EntropyString)
        {

            MD5 md5Hasher = MD5.Create();

            byte[] entropy = md5Hasher.ComputeHash(Encoding.UTF8.GetBytes(EntropyString));

            return entropy;
        }



        public string EncryptPassword()
        {

            byte[] entropy = GetEntropy(login);


            byte[] toEncrypt = Encoding.UTF8.GetBytes(password);


            byte[] protectedData = ProtectedData.Protect(toEncrypt, entropy,
                DataProtectionScope.LocalMachine);


            return Convert.ToBase64String(protectedData);


        }


        /// <summary>
        /// Returns an empty string when encPass is not valid Base64 or DPAPI rejects it, for
        /// example under a different login. A failure therefore looks the same as an empty password
        /// to the caller.
        /// </summary>
        public string DecryptPassword(string encPass)
        {

            byte[] encryptedData = null;


            try
            {
                encryptedData = Convert.FromBase64String(encPass);
            }
            catch (Exception)
            {

                return "";
            }

            byte[] entropy = GetEntropy(login);

            try
            {

                // decrypt the data
                encryptedData = ProtectedData.Unprotect(encryptedData, entropy, DataProtectionScope.LocalMachine);
            }
            catch (Exception)
            {

                return "";
            }

            return Encoding.UTF8.GetString(encryptedData);


        }


        /// <summary>
        /// Returns the Base64 form of the 16-byte MD5 digest, which is always 24 characters ending
        /// in "==".
        /// </summary>
        public string GetMD5Hash(string input)
        {
            MD5 md5 = System.Security.Cryptography.MD5.Create();

            byte[] bytes = md5.ComputeHash(Encoding.UTF8.GetBytes(input));


            return Convert.ToBase64String(bytes);
        }




    }   //  end Protect

}   //  end CalteVikAdmin.Classes
