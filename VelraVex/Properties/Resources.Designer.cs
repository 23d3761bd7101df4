namespace VelraVex.Properties
{
    using System.Diagnostics;
    using System.Resources;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Globalization;

    [DebuggerNonUserCode(), GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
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
                object obj1 = resourceMan;
                if (ReferenceEquals(obj1, null))
                {
                    ResourceManager manager1 = new ResourceManager("VelraVex.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = manager1;
                    obj1 = resourceMan;
                }
                return (ResourceManager)obj1;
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

        internal static string HtmlBlock
        {
            get
            {
                return ResourceManager.GetString("HtmlBlock", resourceCulture);
            }
        }

        internal static string HtmlBlock2
        {
            get
            {
                return ResourceManager.GetString("HtmlBlock2", resourceCulture);
            }
        }

        internal static string HtmlBlock3
        {
            get
            {
                return ResourceManager.GetString("HtmlBlock3", resourceCulture);
            }
        }

        internal static string index
        {
            get
            {
                return ResourceManager.GetString("index", resourceCulture);
            }
        }

        internal static string shelp_index
        {
            get
            {
                return ResourceManager.GetString("shelp_index", resourceCulture);
            }
        }

        internal static string shelp_overview
        {
            get
            {
                return ResourceManager.GetString("shelp_overview", resourceCulture);
            }
        }

        internal static string shelp_search
        {
            get
            {
                return ResourceManager.GetString("shelp_search", resourceCulture);
            }
        }

        internal static string shelp_toc
        {
            get
            {
                return ResourceManager.GetString("shelp_toc", resourceCulture);
            }
        }

        internal static string switch0
        {
            get
            {
                return ResourceManager.GetString("switch0", resourceCulture);
            }
        }

        internal static string switch1
        {
            get
            {
                return ResourceManager.GetString("switch1", resourceCulture);
            }
        }

        internal static string switch2
        {
            get
            {
                return ResourceManager.GetString("switch2", resourceCulture);
            }
        }

        internal static string switch3
        {
            get
            {
                return ResourceManager.GetString("switch3", resourceCulture);
            }
        }

        internal static string SyntaxisBlock
        {
            get
            {
                return ResourceManager.GetString("SyntaxisBlock", resourceCulture);
            }
        }

        internal static string title
        {
            get
            {
                return ResourceManager.GetString("title", resourceCulture);
            }
        }

        internal static string topic_0
        {
            get
            {
                return ResourceManager.GetString("topic_0", resourceCulture);
            }
        }
    }
}
