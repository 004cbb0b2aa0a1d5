// Stand-in for the cloud server that basicset's 上传数据 talks to: HTTP on 127.0.0.1.
// Usage: UploadServer <port> <key> <reader number>...
// POST login, form field token (a reader number, DES-encrypted with the key, Base64):
//   {"code":0,"data":"<32-character token>"} for a reader it knows, code 100005 otherwise.
// POST checkpoint, form fields name, card and type, the token in Authorization:
//   code 0 for a token it issued, 100002 otherwise.
// It prints each request it receives, one line each.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace UploadServer
{
    static class Program
    {
        static void Main(string[] args)
        {
            byte[] key = Encoding.UTF8.GetBytes(args[1]);
            var readers = new HashSet<string>(args.Skip(2));
            var tokens = new HashSet<string>();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("listening on port " + args[0]);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                var form = HttpUtility.ParseQueryString(body, Encoding.UTF8);
                string path = context.Request.Url.AbsolutePath.Trim('/');
                string reply;
                if (path == "login")
                {
                    string reader = Decrypt(form["token"] ?? "", key);
                    Console.WriteLine("login reader=" + reader);
                    if (reader != null && readers.Contains(reader))
                    {
                        string token = Guid.NewGuid().ToString("N");
                        tokens.Add(token);
                        reply = "{\"code\":0,\"data\":\"" + token + "\"}";
                    }
                    else
                        reply = "{\"code\":100005}";
                }
                else if (path == "checkpoint")
                {
                    string token = context.Request.Headers["Authorization"] ?? "";
                    Console.WriteLine("checkpoint name=" + form["name"] + " card=" + form["card"] + " type=" + form["type"] + " token=" + token);
                    reply = "{\"code\":" + (tokens.Contains(token) ? 0 : 100002) + "}";
                }
                else
                {
                    context.Response.StatusCode = 404;
                    reply = "";
                }
                byte[] bytes = Encoding.UTF8.GetBytes(reply);
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// The reader number in a login token, or null when it does not decrypt.
        /// </summary>
        static string Decrypt(string token, byte[] key)
        {
            try
            {
                byte[] data = Convert.FromBase64String(token);
                using (var des = new DESCryptoServiceProvider())
                    return Encoding.UTF8.GetString(des.CreateDecryptor(key, key).TransformFinalBlock(data, 0, data.Length));
            }
            catch (FormatException)
            {
                return null;
            }
            catch (CryptographicException)
            {
                return null;
            }
        }
    }
}
