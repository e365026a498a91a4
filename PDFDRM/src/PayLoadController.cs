/*
 * ExtractPDF works in a fixed order: it decrypts the blocks, refuses an expired document, asks the
 * service through ActivateDevice when the document is device-locked, and only then writes the PDF.
 * It raises ExtractProgress at each stage. ProtectPDF and ReadBlocks share one block layout and
 * the key derivation in CreateAes, so the reader rebuilds the key from the salt stored in the
 * file. Service calls send model properties as form fields.
 */
using AapCommonModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace PDFDRM
{
    /// <summary>
    /// Receives a stage message and a percentage; ExtractPDF reports 50, 60 (device-locked only),
    /// 75 and 90.
    /// </summary>
    public delegate void ExtractProgressHandler(string message, int progress);

    /// <summary>
    /// On success ResultFile and Payload are set; on failure only Reason is, and for an expired
    /// document it is HTML.
    /// </summary>
    public class ExtractResult
    {
        public bool Success { get; set; }
        public string ResultFile { get; set; }
        public PayloadModel Payload { get; set; }
        public string Reason { get; set; }
    }

    /// <summary>
    /// Writes and reads .pdfe files: "PDFE", a salt, then the payload's JSON and the PDF, each
    /// encrypted with AES under a key derived from the salt, and checks a document's rules
    /// before its PDF is written out.
    /// </summary>
    public class PayLoadController
    {
        internal const string API_ADDRESS = "https://docs-service.example/api/";
        /// <summary>
        /// The first four bytes of every .pdfe; ReadBlocks treats any other start as "not a pdfe".
        /// </summary>
        private static readonly byte[] Magic = Encoding.ASCII.GetBytes("PDFE");
        private const string KeySecret = "BrideZo PDFe document key";
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public event ExtractProgressHandler ExtractProgress;

        /// <summary>
        /// Each file gets a fresh random 16-byte salt, so protecting the same PDF twice gives
        /// different keys and different bytes.
        /// </summary>
        public void ProtectPDF(string pdfFile, PayloadModel payload, string pdfeFile)
        {
            var pdf = File.ReadAllBytes(pdfFile);
            var salt = new byte[16];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(salt);
            using (var aes = CreateAes(salt))
            using (var writer = new BinaryWriter(File.Create(pdfeFile)))
            {
                writer.Write(Magic);
                writer.Write(salt);
                // The payload must come first, because GetPayloadFromPDFe decrypts only the first
                // block.
                foreach (var block in new[] { Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(payload)), pdf })
                {
                    // Each block gets its own IV, which is written in front of it so that
                    // ReadBlocks can restore it.
                    aes.GenerateIV();
                    var cipher = aes.CreateEncryptor().TransformFinalBlock(block, 0, block.Length);
                    writer.Write(aes.IV);
                    // The Int32 length prefix tells the reader how much ciphertext to read. With
                    // the default PKCS7 padding, 100 bytes of JSON become 112, and 96 bytes become
                    // 112 too, because a full padding block is added.
                    writer.Write(cipher.Length);
                    writer.Write(cipher);
                }
            }
        }

        /// <summary>
        /// Gives null on any failure: the file is not a pdfe, it is truncated, or its JSON does not
        /// parse.
        /// </summary>
        public PayloadModel GetPayloadFromPDFe(string file)
        {
            try
            {
                // With a count of 1 the PDF block is never decrypted.
                var blocks = ReadBlocks(file, 1);
                return blocks == null ? null : JsonConvert.DeserializeObject<PayloadModel>(Encoding.UTF8.GetString(blocks[0]));
            }
            catch (Exception)
            {
                return null;
            }
        }

        public ExtractResult ExtractPDF(string pdfeFile, string outputFolder, bool inGuidFolder, int readerBuild, string deviceId, PayloadModel payload, string userEmail)
        {
            try
            {
                OnProgress("Reading document...", 50);
                var blocks = ReadBlocks(pdfeFile, 2);
                if (blocks == null)
                    return Failed("The file is not a protected PDF document.");
                // A payload the caller passes, such as one fetched from the service, replaces the
                // one inside the file.
                if (payload == null)
                    payload = JsonConvert.DeserializeObject<PayloadModel>(Encoding.UTF8.GetString(blocks[0]));

                var prop = payload.ExtendedProp;
                // An ExpiryDate of 0 means the document does not expire. For example, an expiry
                // one day ago is 86400 seconds below the current epoch value, so the document is
                // refused.
                if (prop != null && prop.ExpiryDate != 0 && prop.ExpiryDate <= DateToEpoch(DateTime.UtcNow))
                    return Failed($"<html><body><h3>This document has expired</h3><p>It could be read until {Epoch.AddSeconds(prop.ExpiryDate).ToLocalTime():f}. Please ask its owner for a new copy.</p></body></html>");
                if (prop != null && prop.IsDeviceLocked)
                {
                    OnProgress("Validating device...", 60);
                    // An empty deviceId falls back to this machine's hashed name, which is also
                    // the id that DeAuthorizeDevice sends.
                    var refusal = ActivateDevice(payload, string.IsNullOrEmpty(deviceId) ? GetDeviceId() : deviceId, userEmail);
                    if (refusal != null)
                        return Failed(refusal);
                }

                OnProgress("Decrypting document...", 75);
                var folder = string.IsNullOrEmpty(outputFolder) ? Path.GetTempPath() : outputFolder;
                // A new GUID folder per call keeps repeated extractions from overwriting each
                // other.
                if (inGuidFolder)
                    folder = Path.Combine(folder, Guid.NewGuid().ToString());
                Directory.CreateDirectory(folder);
                // The name comes from the .pdfe file: "report.pdfe" gives "report.pdf" in the
                // chosen folder, and WriteAllBytes replaces any file already there.
                var resultFile = Path.Combine(folder, Path.GetFileNameWithoutExtension(pdfeFile) + ".pdf");
                File.WriteAllBytes(resultFile, blocks[1]);
                OnProgress("Document ready", 90);
                return new ExtractResult { Success = true, ResultFile = resultFile, Payload = payload };
            }
            catch (Exception ex)
            {
                // Catches failures such as a truncated file or a decryption error, so the caller
                // gets a plain-text reason instead of an exception.
                return Failed("The document could not be read: " + ex.Message);
            }
        }

        public Tuple<bool, string> DeAuthorizeDevice(string documentId)
        {
            // The id is always this machine's, so only an activation made without an explicit
            // deviceId is removed.
            var parameters = new Dictionary<string, string> { { "DocumentId", documentId }, { "DeviceId", GetDeviceId() } };
            return ApiCallsHelper.Helper.MakePostAPICall(API_ADDRESS, "document/DeAuthorizeDevice", parameters, Headers());
        }

        public static long DateToEpoch(DateTime date)
        {
            // Local and unspecified times are converted to UTC first, and the cast drops
            // fractions: 1970-01-02 00:00 UTC gives 86400.
            return (long)(date.ToUniversalTime() - Epoch).TotalSeconds;
        }

        public static bool LogDocumentViewing(DocumentViewLogModel model)
        {
            return ApiCallsHelper.Helper.MakePostAPICall(API_ADDRESS, "document/LogDocumentView", Fields(model), Headers()).Item1;
        }

        /// <summary>
        /// Null when the service lets this device open the document (activating it if needed),
        /// else why not.
        /// </summary>
        private static string ActivateDevice(PayloadModel payload, string deviceId, string userEmail)
        {
            // A null email is sent as an empty string.
            var validation = new DocumentValidationModel { DeviceId = deviceId, DocumentId = payload.Identifier, MaxDevices = payload.ExtendedProp.MaxDevices, EmailAddress = userEmail ?? "" };
            var response = ApiCallsHelper.Helper.MakePostAPICall(API_ADDRESS, "document/ValidateDevice", Fields(validation), Headers());
            if (!response.Item1)
                return "The document service could not validate this device: " + response.Item2;
            var result = JsonConvert.DeserializeObject<DocumentValidationResultModel>(response.Item2);
            // A device that is already activated opens the document without using up a new slot.
            if (result.IsAlreadyActivated)
                return null;
            // With MaxDevices 1 and one activation held, a new device is refused, and with
            // MaxDevices 0 every new device is refused.
            if (result.TotalActivations >= validation.MaxDevices)
                return $"This document is already activated on the {validation.MaxDevices} device(s) it allows.";
            var activation = new DocumentActivationModel { DocumentId = payload.Identifier, DeviceId = deviceId, DateActivated = DateToEpoch(DateTime.Now), ActivationId = Guid.NewGuid().ToString() };
            response = ApiCallsHelper.Helper.MakePostAPICall(API_ADDRESS, "document/ActivateDevice", Fields(activation), Headers());
            return response.Item1 ? null : "The document service could not activate this device: " + response.Item2;
        }

        private static string GetDeviceId()
        {
            // The id is the SHA-256 of the machine name as 64 hex characters without dashes, so it
            // stays the same across runs on one machine.
            using (var sha = SHA256.Create())
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName))).Replace("-", "");
        }

        private static Dictionary<string, string> Headers()
        {
            // Every POST is sent form-encoded, matching the fields that Fields builds.
            return new Dictionary<string, string> { { "content-type", "application/x-www-form-urlencoded" } };
        }

        private static Dictionary<string, string> Fields(object model)
        {
            // Each public property becomes a field named after it; Convert.ToString turns null
            // into an empty string and bools into "True" or "False".
            return model.GetType().GetProperties().ToDictionary(p => p.Name, p => Convert.ToString(p.GetValue(model)));
        }

        private static Aes CreateAes(byte[] salt)
        {
            var aes = Aes.Create();
            // PBKDF2 with 10000 iterations gives 32 bytes, so the key is AES-256, and it depends
            // only on the fixed secret and the salt.
            using (var derive = new Rfc2898DeriveBytes(KeySecret, salt, 10000))
                aes.Key = derive.GetBytes(32);
            return aes;
        }

        /// <summary>
        /// The first count blocks of a .pdfe, decrypted; null when the file is not one.
        /// </summary>
        private static byte[][] ReadBlocks(string file, int count)
        {
            using (var reader = new BinaryReader(File.OpenRead(file)))
            {
                // Fewer than 20 bytes cannot hold the magic and the salt. A header that is valid
                // but followed by a truncated body still throws later, when the lengths or the
                // ciphertext run short.
                if (reader.BaseStream.Length < 20 || !reader.ReadBytes(4).SequenceEqual(Magic))
                    return null;
                using (var aes = CreateAes(reader.ReadBytes(16)))
                {
                    var blocks = new byte[count][];
                    for (int i = 0; i < count; i++)
                    {
                        aes.IV = reader.ReadBytes(16);
                        // The stored length is read first, and then exactly that much ciphertext.
                        var cipher = reader.ReadBytes(reader.ReadInt32());
                        blocks[i] = aes.CreateDecryptor().TransformFinalBlock(cipher, 0, cipher.Length);
                    }
                    return blocks;
                }
            }
        }

        private void OnProgress(string message, int progress)
        {
            ExtractProgress?.Invoke(message, progress);
        }

        private static ExtractResult Failed(string reason)
        {
            return new ExtractResult { Success = false, Reason = reason };
        }
    }
}
