namespace Talvania.Properties {
    using System.Drawing;
    using System.Globalization;
    using System.Resources;

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal class Resources {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal Resources() {
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    ResourceManager temp = new ResourceManager("Talvania.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static Bitmap IconDeviceLarge {
            get {
                object obj = ResourceManager.GetObject("IconDeviceLarge", resourceCulture);
                return (Bitmap)obj;
            }
        }

        internal static Bitmap image001 {
            get {
                object obj = ResourceManager.GetObject("image001", resourceCulture);
                return (Bitmap)obj;
            }
        }

        internal static Bitmap StatusChecked {
            get {
                object obj = ResourceManager.GetObject("StatusChecked", resourceCulture);
                return (Bitmap)obj;
            }
        }

        internal static Bitmap StatusClosed {
            get {
                object obj = ResourceManager.GetObject("StatusClosed", resourceCulture);
                return (Bitmap)obj;
            }
        }

        internal static Bitmap StatusNone {
            get {
                object obj = ResourceManager.GetObject("StatusNone", resourceCulture);
                return (Bitmap)obj;
            }
        }

        internal static Bitmap TabDataPageActive {
            get {
                object obj = ResourceManager.GetObject("TabDataPageActive", resourceCulture);
                return (Bitmap)obj;
            }
        }

        internal static Bitmap TabDataPageNoActive {
            get {
                object obj = ResourceManager.GetObject("TabDataPageNoActive", resourceCulture);
                return (Bitmap)obj;
            }
        }

        internal static Bitmap ToolBoxCloseButtonImage {
            get {
                object obj = ResourceManager.GetObject("ToolBoxCloseButtonImage", resourceCulture);
                return (Bitmap)obj;
            }
        }

        internal static Bitmap ToolBoxTabImage {
            get {
                object obj = ResourceManager.GetObject("ToolBoxTabImage", resourceCulture);
                return (Bitmap)obj;
            }
        }

        internal static Bitmap ToolStripDownLoadButtonIcon {
            get {
                object obj = ResourceManager.GetObject("ToolStripDownLoadButtonIcon", resourceCulture);
                return (Bitmap)obj;
            }
        }

        internal static Bitmap ToolStripNewButtonIcon {
            get {
                object obj = ResourceManager.GetObject("ToolStripNewButtonIcon", resourceCulture);
                return (Bitmap)obj;
            }
        }

        internal static Bitmap ToolStripOpenButtonIcon {
            get {
                object obj = ResourceManager.GetObject("ToolStripOpenButtonIcon", resourceCulture);
                return (Bitmap)obj;
            }
        }

        internal static Bitmap ToolStripSaveButtonIcon {
            get {
                object obj = ResourceManager.GetObject("ToolStripSaveButtonIcon", resourceCulture);
                return (Bitmap)obj;
            }
        }

        internal static Bitmap ToolStripUpLoadButtonIcon {
            get {
                object obj = ResourceManager.GetObject("ToolStripUpLoadButtonIcon", resourceCulture);
                return (Bitmap)obj;
            }
        }
    }
}
