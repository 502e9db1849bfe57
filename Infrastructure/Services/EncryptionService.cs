/*
 * Encrypts a file into a sibling file with a ".enc" suffix and decrypts such files back, using AES
 * with a key and IV derived from a password by Rfc2898DeriveBytes over 100,000 iterations. Encrypt
 * draws a fresh random 16-byte salt, writes it unencrypted at the start of the output and streams
 * the ciphertext after it. Decrypt reads those 16 bytes back to derive the same key and IV, so
 * both methods depend on this layout. Failures while copying are logged and reported by an empty
 * returned path instead of an exception.
 */
using Telridor.VelteVio.Application.Common.Interfaces;
using Microsoft.Extensions.Logging;
using System.Security.Cryptography;
using System.IO;

namespace Telridor.VelteVio.Infrastructure.Services
{
    public class EncryptionService : IEncryptionService
    {
        private readonly ILogger<EncryptionService> _logger;

        public EncryptionService(ILogger<EncryptionService> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// The directory is only checked or created, and the output is written beside file, not
        /// inside directory. Returns the new path, or an empty string when encryption fails; a
        /// failure to create the directory is logged and rethrown.
        /// </summary>
        public string Encrypt(string directory, string file, string encryptionKey)
        {
            if (!Directory.Exists(directory))
            {
                try
                {
                    Directory.CreateDirectory(directory);
                }
                catch (Exception ex)
                {
                    _logger.LogError($"Can not create encrypt backup. Could not create backup directory at {directory}. Error: {ex}.");
                    throw;
                }
            }
            var encryptedZipOutputFilename = "";

            // Each call draws a new salt, so encrypting the same file twice with one password
            // gives different outputs.
            GenerateKeyAndIV(encryptionKey, out byte[] key, out byte[] iv, out byte[] salt);

            // Encrypt the zipped backup file
            string encryptedOutputFile = file + ".enc";
            try
            {
                using (var outputFileStream = new FileStream(encryptedOutputFile, FileMode.Create, FileAccess.Write))
                {
                    // Write the salt at the beginning of the output file
                    outputFileStream.Write(salt, 0, salt.Length);

                    // The salt is already in the output as plain bytes, because the CryptoStream
                    // wraps the stream only from here on.
                    using (var inputFileStream = new FileStream(file, FileMode.Open, FileAccess.Read))
                    using (var aes = Aes.Create())
                    {
                        aes.Key = key;
                        aes.IV = iv;

                        using (var cryptoStream = new CryptoStream(outputFileStream, aes.CreateEncryptor(), CryptoStreamMode.Write))
                        {
                            // Leaving the CryptoStream's using block writes the final padded
                            // block, so the output is complete only after that.
                            inputFileStream.CopyTo(cryptoStream);
                        }
                    }
                }
                encryptedZipOutputFilename = encryptedOutputFile;
            }
            catch (Exception ex)
            {
                _logger.LogError("Could not encrypt zipped backup file. Error: {0}", ex.ToString());
            }

            // With the arguments 1 and 0, the zero value selects the third, empty section of the
            // custom format, so the log reads "Encrypted 1 backup."
            _logger.LogInformation("Encrypted {0} backup{1:'s';'s';''}.", 1, 0);
            return encryptedZipOutputFilename;
        }

        /// <summary>
        /// Returns null when the directory is missing and an empty string when decryption fails.
        /// The directory is only checked, and the output goes beside file.
        /// </summary>
        public string Decrypt(string directory, string file, string encryptionKey)
        {
            if (!Directory.Exists(directory))
            {
                _logger.LogError("Decryption backup directory does not exist at " + directory + ".");
                return null;
            }
            var decryptedZipOutputFilename = "";

            // Decrypt the zipped backup file
            // Removes every ".enc" in the path, not only the extension: "a.enc.zip.enc" becomes
            // "a.zip".
            string decryptedOutputFile = file.Replace(".enc", "");

            try
            {
                using (var inputFileStream = new FileStream(file, FileMode.Open, FileAccess.Read))
                {
                    // Read the salt from the beginning of the input file
                    var salt = new byte[16];
                    // These 16 bytes are the salt that Encrypt wrote, and reading them leaves the
                    // stream at the cipher data that the CryptoStream reads next.
                    inputFileStream.Read(salt, 0, salt.Length);

                    // Derive key and IV from password and salt
                    GenerateKeyAndIV(encryptionKey, salt, out byte[] key, out byte[] iv);

                    // FileMode.Create overwrites any existing file at the derived path.
                    using (var outputFileStream = new FileStream(decryptedOutputFile, FileMode.Create, FileAccess.Write))
                    using (var aes = Aes.Create())
                    {
                        aes.Key = key;
                        aes.IV = iv;

                        using (var cryptoStream = new CryptoStream(inputFileStream, aes.CreateDecryptor(), CryptoStreamMode.Read))
                        {
                            cryptoStream.CopyTo(outputFileStream);
                        }
                    }
                }

                decryptedZipOutputFilename = decryptedOutputFile;
            }
            catch (Exception ex)
            {
                _logger.LogError("Could not decrypt file " + file + ". Error: " + ex.Message);
            }

            _logger.LogInformation("Decrypted {0} backup{1:'s';'s';''}.", 1, 0);
            return decryptedZipOutputFilename;
        }

        /// <summary>
        /// Encryption overload: fills a 16-byte salt from a cryptographic random generator, then
        /// derives the key and IV from it.
        /// </summary>
        private static void GenerateKeyAndIV(string password, out byte[] key, out byte[] iv, out byte[] salt)
        {
            salt = new byte[16];
            using (var rngCsp = new RNGCryptoServiceProvider())
            {
                rngCsp.GetBytes(salt);
            }

            GenerateKeyAndIV(password, salt, out key, out iv);
        }

        /// <summary>
        /// Key and IV come from one derivation stream: the first 32 bytes become the AES-256 key
        /// and the next 16 become the IV. Both paths call this method, so changing the order, the
        /// counts or the iteration count would make existing files undecryptable.
        /// </summary>
        private static void GenerateKeyAndIV(string password, byte[] salt, out byte[] key, out byte[] iv)
        {
            using (var rfc2898 = new Rfc2898DeriveBytes(password, salt, 100000))
            {
                key = rfc2898.GetBytes(32); // 32 bytes = 256 bits
                iv = rfc2898.GetBytes(16);  // 16 bytes = 128 bits
            }
        }
    }
}
