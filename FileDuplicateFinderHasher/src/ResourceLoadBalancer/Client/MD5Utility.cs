/*
 * Computes MD5 digests as lowercase hex text for a string's UTF-8 bytes, for a file read from
 * disk, or for an in-memory byte array. The two content overloads wrap the hash and a size in a
 * ResourceDataContract. When hashing throws, they store a fixed failure text in place of the hash,
 * and callers test for that text to drop such records.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using ResourceLoadBalancer.WebServices.Contracts.Data;
using System.Security.AccessControl;


namespace ResourceLoadBalancer.Client
{
    public class MD5Utility
    {
        public MD5Utility()
        {

        }

        /// <summary>
        /// Returns the lowercase hex MD5 of the string's UTF-8 bytes, which is 32 characters.
        /// </summary>
        public string CalculateMD5Hash(string input)
        {
            // compute md5 hash of input string
            MD5 md5 = System.Security.Cryptography.MD5.Create();
            StringBuilder sb = new StringBuilder();
            byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(input);

            byte[] hash = md5.ComputeHash(inputBytes);

            // format each byte as a hexadecimal string
            for (int i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("x2"));
            }

            // return hexstring
            return sb.ToString();
        }

        /// <summary>
        /// Opens the file with FileShare.ReadWrite, so a file another process holds open for
        /// writing can still be read. The size is read from file.Length after the try, so a missing
        /// file throws from this method even though read failures are caught.
        /// </summary>
        public ResourceDataContract CalculateMD5Hash(FileInfo file)
        {
            ResourceDataContract resource = new ResourceDataContract();
            StringBuilder sb = new StringBuilder();

            try
            {
                // compute md5 hash of file                
                MD5 md5 = new MD5CryptoServiceProvider();

                using (FileStream fs = file.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    byte[] hash = md5.ComputeHash(fs);

                    // format each byte as a hexadecimal string
                    for (int i = 0; i < hash.Length; i++)
                    {
                        sb.Append(hash[i].ToString("x2"));
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                // Hex digits are appended only after the whole digest is computed, so sb is empty
                // here and Hash becomes exactly the failure text.
                sb.Append("Unable to access file");
            }

            resource.Hash = sb.ToString();
            resource.SizeInBytes = file.Length;            

            return resource;
        }

        public ResourceDataContract CalculateMD5Hash(byte[] file)
        {
            ResourceDataContract resource = new ResourceDataContract();
            StringBuilder sb = new StringBuilder();

            try
            {
                // compute md5 hash of file
                MD5 md5 = new MD5CryptoServiceProvider();

                byte[] hash = md5.ComputeHash(file);

                // format each byte as a hexadecimal string
                for (int i = 0; i < hash.Length; i++)
                {
                    sb.Append(hash[i].ToString("x2"));
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                sb.Append("Unable to access file");
            }

            resource.Hash = sb.ToString();
            // The size is the array length, which is the number of bytes that were hashed.
            resource.SizeInBytes = file.Length;            

            return resource;
        }
    }
}
