// Stand-in for the sign-in service's web host (127.0.0.1:9545): the forgot-password, sign-up and
// user-center pages, and each user's head image (a JPEG drawn in a colour taken from the user id).
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace AccountServerStandIn
{
    public sealed class PageServer
    {
        private readonly AccountServer _server;
        private HttpListener _listener;

        public PageServer(AccountServer server)
        {
            _server = server;
        }

        public void Start(string prefix)
        {
            _listener = new HttpListener();
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            new Thread(Serve) { IsBackground = true, Name = "PageServer" }.Start();
        }

        public void Stop()
        {
            try { _listener.Close(); } catch (Exception) { }
        }

        private void Serve()
        {
            var listener = _listener;
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("PageServer: " + e.Message);
                }
                finally
                {
                    try { context.Response.Close(); } catch (Exception) { }
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath.Trim('/');
            var parts = path.Split('/');
            int userId;
            AccountServer.User user = null;
            if (parts.Length == 2 && int.TryParse(Path.GetFileNameWithoutExtension(parts[1]), out userId))
                user = _server.FindUser(userId);

            if (path == "forgot")
                Write(context, "text/html; charset=utf-8", Page("Forgot password", "Reset the password of your account."));
            else if (path == "signup")
                Write(context, "text/html; charset=utf-8", Page("Sign up", "Create a new account."));
            else if (parts[0] == "user" && user != null)
                Write(context, "text/html; charset=utf-8", Page("User center", WebUtility.HtmlEncode(user.NickName) + " (" + user.Name + ")"));
            else if (parts[0] == "head" && user != null && parts[1].EndsWith(".jpg"))
                Write(context, "image/jpeg", HeadImage(user.Id));
            else
                context.Response.StatusCode = 404;
        }

        private static byte[] Page(string title, string body)
        {
            return Encoding.UTF8.GetBytes("<html><head><title>" + title + "</title></head><body><h1>" + title + "</h1><p>" + body + "</p></body></html>");
        }

        private static byte[] HeadImage(int userId)
        {
            var random = new Random(userId);
            using (var bitmap = new Bitmap(64, 64))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var stream = new MemoryStream())
            {
                graphics.Clear(Color.FromArgb(random.Next(256), random.Next(256), random.Next(256)));
                graphics.FillEllipse(Brushes.White, 20, 8, 24, 24);
                graphics.FillEllipse(Brushes.White, 8, 36, 48, 40);
                bitmap.Save(stream, ImageFormat.Jpeg);
                return stream.ToArray();
            }
        }

        private static void Write(HttpListenerContext context, string contentType, byte[] data)
        {
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
        }
    }
}
