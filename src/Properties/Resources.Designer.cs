namespace Patrol.Properties
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.Resources;
    using System.Runtime.CompilerServices;

    [CompilerGenerated(), GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0"), DebuggerNonUserCode()]
    internal class Resources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    ResourceManager temp = new ResourceManager("Patrol.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static System.Drawing.Bitmap a07
        {
            get
            {
                object obj = ResourceManager.GetObject("a07", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap a104
        {
            get
            {
                object obj = ResourceManager.GetObject("a104", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap a11
        {
            get
            {
                object obj = ResourceManager.GetObject("a11", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap a12345
        {
            get
            {
                object obj = ResourceManager.GetObject("a12345", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap a1d
        {
            get
            {
                object obj = ResourceManager.GetObject("a1d", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap a1f
        {
            get
            {
                object obj = ResourceManager.GetObject("a1f", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap a1g
        {
            get
            {
                object obj = ResourceManager.GetObject("a1g", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap a1k
        {
            get
            {
                object obj = ResourceManager.GetObject("a1k", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap a5
        {
            get
            {
                object obj = ResourceManager.GetObject("a5", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap browser_48px_526031_easyicon_net
        {
            get
            {
                object obj = ResourceManager.GetObject("browser_48px_526031_easyicon.net", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Chart8
        {
            get
            {
                object obj = ResourceManager.GetObject("Chart8", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap D
        {
            get
            {
                object obj = ResourceManager.GetObject("D", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap document_import_32px_15005_easyicon_net
        {
            get
            {
                object obj = ResourceManager.GetObject("document_import_32px_15005_easyicon.net", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap EXCEL
        {
            get
            {
                object obj = ResourceManager.GetObject("EXCEL", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap HRD6_3
        {
            get
            {
                object obj = ResourceManager.GetObject("HRD6-3", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap IE_48px_1070774_easyicon_net
        {
            get
            {
                object obj = ResourceManager.GetObject("IE_48px_1070774_easyicon.net", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap img22
        {
            get
            {
                object obj = ResourceManager.GetObject("img22", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap information_info_48px_522527_easyicon_net
        {
            get
            {
                object obj = ResourceManager.GetObject("information_info_48px_522527_easyicon.net", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string Key
        {
            get
            {
                return ResourceManager.GetString("Key", resourceCulture);
            }
        }

        internal static string NewQuery1
        {
            get
            {
                return ResourceManager.GetString("NewQuery1", resourceCulture);
            }
        }

        internal static string NewQuery2
        {
            get
            {
                return ResourceManager.GetString("NewQuery2", resourceCulture);
            }
        }

        internal static string NewQuery3
        {
            get
            {
                return ResourceManager.GetString("NewQuery3", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap OOFL
        {
            get
            {
                object obj = ResourceManager.GetObject("OOFL", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string PWD
        {
            get
            {
                return ResourceManager.GetString("PWD", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap qu
        {
            get
            {
                object obj = ResourceManager.GetObject("qu", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string ReadError1
        {
            get
            {
                return ResourceManager.GetString("ReadError1", resourceCulture);
            }
        }

        internal static string ReadError2
        {
            get
            {
                return ResourceManager.GetString("ReadError2", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap Report
        {
            get
            {
                object obj = ResourceManager.GetObject("Report", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap server_48px_506276_easyicon_net
        {
            get
            {
                object obj = ResourceManager.GetObject("server_48px_506276_easyicon.net", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string Token
        {
            get
            {
                return ResourceManager.GetString("Token", resourceCulture);
            }
        }

        internal static string upAddr
        {
            get
            {
                return ResourceManager.GetString("upAddr", resourceCulture);
            }
        }

        internal static string UpCheck
        {
            get
            {
                return ResourceManager.GetString("UpCheck", resourceCulture);
            }
        }

        internal static string UpRecord
        {
            get
            {
                return ResourceManager.GetString("UpRecord", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap 巡天软件背景
        {
            get
            {
                object obj = ResourceManager.GetObject("巡天软件背景", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap 巡更软件界面_201711_2_
        {
            get
            {
                object obj = ResourceManager.GetObject("巡更软件界面 201711(2)", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap 巡更软件界面_中性
        {
            get
            {
                object obj = ResourceManager.GetObject("巡更软件界面 中性", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
