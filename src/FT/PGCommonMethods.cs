/*
 * Builds JSON requests to the payment gateway's transaction API and posts them. There are two
 * kinds: an initiate call signed with a checksum, and a process call that carries a transaction
 * token and pays by UPI or net banking. The caller passes every value in one dictionary. The base
 * URL and website name come from appSettings. A failed HTTP call is logged to the PG category and
 * returned as an empty string.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace FT.PGBL
{
    public static class PGCommonMethods
    {
        // "1": Initiate, "2": Process Transaction. Returns the answer, "" where none came.
        public static string ProcessPaytmAPI(string strApiType, Dictionary<string, string> dctParam)
        {
            string strApi = "processTransaction";
            var dctHead = new Dictionary<string, string>();
            // Both calls send mid and orderId in the body, and the same two values go into the
            // query string below.
            var dctBody = new Dictionary<string, object> { { "mid", dctParam["Mid"] }, { "orderId", dctParam["TransRefNo"] } };
            if (strApiType == "1")
            {
                strApi = "initiateTransaction";
                dctBody["requestType"] = "Payment";
                dctBody["websiteName"] = ConfigurationManager.AppSettings["PaytmWebsiteName"];
                dctBody["callbackUrl"] = dctParam["ReturnUrl"];
                dctBody["txnAmount"] = new { value = dctParam["Amount"], currency = dctParam["Currency"] };
                dctBody["userInfo"] = new { custId = dctParam["UserId"] };
            }
            else
            {
                // UPI is chosen by whether the UPIId key is present, not by its value; without it,
                // BankCode must be present or the indexer throws.
                bool bIsUPI = dctParam.ContainsKey("UPIId");
                dctHead["txnToken"] = dctParam["TxnToken"];
                dctHead["channelId"] = "WEB";
                dctBody["requestType"] = "NATIVE";
                dctBody["paymentMode"] = bIsUPI ? "UPI" : "NET_BANKING";
                // For example, UPIId "me@upi" gives payerAccount "me@upi", while BankCode "SBI"
                // gives channelCode "SBI".
                dctBody[bIsUPI ? "payerAccount" : "channelCode"] = dctParam[bIsUPI ? "UPIId" : "BankCode"];
            }
            // The body is serialized once, so the checksum covers exactly the text that is posted
            // as body.
            string strBody = JsonConvert.SerializeObject(dctBody);
            if (strApiType == "1")
                dctHead["signature"] = GenerateChecksum(strBody, dctParam["SecretKey"]);
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                try
                {
                    // The head is serialized after the signature is added; UploadString sends a
                    // POST.
                    return client.UploadString(ConfigurationManager.AppSettings["PaytmBankUrl"] + "/theia/api/v1/" + strApi + "?mid=" + dctParam["Mid"] + "&orderId=" + dctParam["TransRefNo"],
                        "{\"body\":" + strBody + ",\"head\":" + JsonConvert.SerializeObject(dctHead) + "}");
                }
                catch (WebException ex)
                {
                    // An error status from the server also raises WebException in WebClient, so
                    // the answer body is dropped and the caller gets "".
                    LogWriter.WriteLog("PGCommonMethods", strApi, ex.Message, "PG");
                    return "";
                }
            }
        }

        // base64 of AES-CBC, by the merchant key, of SHA-256 hex of "body|salt", then salt.
        static string GenerateChecksum(string strBody, string strKey)
        {
            // Four hex characters from a new GUID, so the same body gives a different checksum on
            // each call.
            string strSalt = Guid.NewGuid().ToString("N").Substring(0, 4);
            byte[] bytHash = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(strBody + "|" + strSalt));
            // The lowercase hex of the 32-byte hash is 64 characters; with the salt this makes 68
            // bytes, which the default PKCS7 padding brings to 80, or 108 base64 characters.
            byte[] bytData = Encoding.UTF8.GetBytes(BitConverter.ToString(bytHash).Replace("-", "").ToLower() + strSalt);
            // The key is the UTF-8 bytes of the merchant key, which must be 16, 24 or 32 bytes
            // long or CreateEncryptor throws.
            using (var aes = Aes.Create())
                return Convert.ToBase64String(aes.CreateEncryptor(Encoding.UTF8.GetBytes(strKey), Encoding.UTF8.GetBytes("@@@@&&&&####$$$$")).TransformFinalBlock(bytData, 0, bytData.Length));
        }
    }
}
