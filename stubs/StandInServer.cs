// Stand-in for the two servers that SELTEZA B2B Desktop talks to and that can't be had here:
// the vendor panel (latest version, installer, company address) and a company's B2B site
// (name, logo, icon, login). Plain HTTP on loopback (HttpListener), with only the endpoints the
// program calls. Whoever starts it gives it its data; it answers from that data alone.
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Script.Serialization;

namespace SELTEZA.B2BDesktop.Stubs
{
    public sealed class StandInServer
    {
        public const string WrongLoginMessage = "Kullanıcı adı veya şifre hatalı.";

        private readonly HttpListener _listener = new HttpListener();
        private readonly JavaScriptSerializer _serializer = new JavaScriptSerializer();

        public StandInServer(string baseUrl)
        {
            BaseUrl = baseUrl.TrimEnd('/') + "/";
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            Task.Run(ServeAsync);
        }

        public string BaseUrl { get; }
        public string LatestVersion { get; set; }
        public string InstallerFile { get; set; }
        public string CompanyAddress { get; set; }
        public string CompanyName { get; set; }
        public byte[] Logo { get; set; }
        public byte[] Icon { get; set; }
        public Dictionary<string, Account> Accounts { get; } = new Dictionary<string, Account>();
        public string LastMacAdres { get; private set; }

        public sealed class Account
        {
            public string Password { get; set; }
            public string CariGuid { get; set; }
            public string PlasiyerGuid { get; set; }
        }

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch
                {
                    return;
                }

                try
                {
                    Handle(context);
                }
                catch
                {
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        private void Handle(HttpListenerContext context)
        {
            switch (context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath)
            {
                case "POST /Musteri/MasaustuVersiyonKontrol": WriteJson(context, LatestVersion); break;
                case "GET /Musteri/Masaustu": WriteBytes(context, InstallerFile == null ? null : File.ReadAllBytes(InstallerFile)); break;
                case "POST /Musteri/MasaustuSorgu": WriteJson(context, CompanyAddress); break;
                case "GET /Login/MasaustuName": WriteJson(context, CompanyName ?? string.Empty); break;
                case "GET /Content/Desktop/logo.png": WriteBytes(context, Logo); break;
                case "GET /Content/Desktop/icon.ico": WriteBytes(context, Icon); break;
                case "POST /Login/GetJsonCari": Login(context); break;
                default: context.Response.StatusCode = 404; break;
            }
        }

        private void Login(HttpListenerContext context)
        {
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();

            var form = HttpUtility.ParseQueryString(body);
            LastMacAdres = form["MacAdres"];

            if (Accounts.TryGetValue(form["Username"] ?? string.Empty, out var account) && account.Password == form["password"])
                WriteJson(context, new Dictionary<string, string> { { "CariGuid", account.CariGuid }, { "PlasiyerGuid", account.PlasiyerGuid } });
            else
                WriteJson(context, new Dictionary<string, string> { { "Uyari", WrongLoginMessage } });
        }

        private void WriteJson(HttpListenerContext context, object value)
        {
            context.Response.ContentType = "application/json; charset=utf-8";
            WriteBytes(context, Encoding.UTF8.GetBytes(_serializer.Serialize(value)));
        }

        private static void WriteBytes(HttpListenerContext context, byte[] bytes)
        {
            if (bytes == null)
            {
                context.Response.StatusCode = 404;
                return;
            }

            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
