/*
 * Keeps a static icon registry made of two ImageLists, one at 16 and one at 32 pixels, filled in
 * step. One table maps string keys to the index both lists share, and another maps keys to the
 * name of the embedded PNG behind them. InitializeIcons fills the lists once from manifest
 * resources, letting several keys reuse one image name, and adds composite icons made by
 * CreateOverlay. CreateOverlay draws one resource image over another at a chosen opacity, caches
 * the result under a key built from both names and the alpha, and returns its index through
 * AddImage. Idx, KeyOf and ImgFile read the tables and fall back to index 1 or the name "_default"
 * for unknown input.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;

namespace LanriDor.AppMon.AmAdminConsole
{
    public class CMonIcon
    {
        /// <summary>
        /// Key to its index in Icon16 and Icon32. Several keys may hold the same index, as
        /// "software" and "details.software" do.
        /// </summary>
        private static Hashtable IdxTable = new Hashtable();
        /// <summary>
        /// Key to resource image name. Composite keys map to their base image name, not to a
        /// composite picture.
        /// </summary>
        private static Hashtable ImgFileTable = new Hashtable();
        public static ImageList Icon16 = new ImageList();
        public static ImageList Icon32 = new ImageList();

        /// <summary>
        /// For a missing key the lookup gives null, and the cast to int throws, so 1 is returned.
        /// After InitializeIcons that is the "_default" image, because "_null" took index 0.
        /// </summary>
        public static int Idx(string key)
        {
            int idx = 1;
            try
            {
                idx = (int)IdxTable[key];
            }
            catch 
            {
                // let 1 as default
            }
            return idx;

        }

        /// <summary>
        /// Linear reverse lookup. When several keys share an index, whichever the Hashtable
        /// enumerates first wins, so the index of "details.software" may come back as "software".
        /// Unknown indices give "_default".
        /// </summary>
        public static string KeyOf(int idx)
        {
            foreach (string key in IdxTable.Keys)
            {
                if (idx == (int)IdxTable[key]) return key;
            }
            return "_default";
        }

        /// <summary>
        /// Unknown keys map to the "_default" image name, so resource loads for them fall back to
        /// that PNG.
        /// </summary>
        public static string ImgFile(string key)
        {
            string ret = (string)ImgFileTable[key];
            if (ret != null) return ret;
            else return "_default";
        }

        public static void InitializeIcons()
        {
            // Runs only once: a non-empty index table means the lists are already filled.
            if (IdxTable.Count > 0) return;

            Icon16.Images.Clear();
            Icon32.Images.Clear();
            Icon16.ColorDepth = ColorDepth.Depth32Bit;
            Icon16.ImageSize = new Size(16, 16);
            Icon16.TransparentColor = Color.Empty;
            Icon32.ColorDepth = ColorDepth.Depth32Bit;
            Icon32.ImageSize = new Size(32, 32);
            Icon32.TransparentColor = Color.Empty;
            
            // Order matters: these go first so "_null" is index 0 and "_default" is index 1, the
            // fallback of Idx. The marker images also exist before any CreateOverlay call below,
            // which would otherwise load "_default" in their place.
            AddImgRes("_null");
            AddImgRes("_default");
            AddImgRes("_new");
            AddImgRes("_changed");
            AddImgRes("_busy");
            AddImgRes("exclam");

            AddImgRes("details.summary");

            AddImgRes("details.summary.computer");
            // The two-argument form files a key under another image name, so several keys reuse
            // one picture while each still gets its own index.
            AddImgRes("details.summary.computer.Operating System", "flag");
            AddImgRes("details.summary.computer.OS Version", "flag");
            AddImgRes("details.summary.computer.System Type", "pc on");
            AddImgRes("details.summary.computer.Computer Name", "pc on");
            AddImgRes("details.summary.computer.User Logon", "user");
            AddImgRes("details.summary.computer.Domain", "clients");
            AddImgRes("details.summary.computer.Board Name", "details.summary.motherboard");
            AddImgRes("details.summary.computer.Memory", "details.motherboard.memory");

            AddImgRes("details.summary.display");
            AddImgRes("details.summary.input");
            AddImgRes("details.summary.motherboard");
            AddImgRes("details.summary.motherboard.CPU", "details.motherboard.cpu");
            AddImgRes("details.summary.multimedia");
            AddImgRes("details.summary.network");
            AddImgRes("details.summary.printer");
            AddImgRes("details.summary.storage");

            AddImgRes("details.body");
            AddImgRes("details.body.battery");
            AddImgRes("details.body.chassis");
            AddImgRes("details.body.fan");
            AddImgRes("details.body.powersupply");

            AddImgRes("details.display");
            AddImgRes("details.display.adapter");
            AddImgRes("details.display.monitor");

            AddImgRes("details.motherboard");
            AddImgRes("details.motherboard.cpu");
            AddImgRes("details.motherboard.mainboard");
            AddImgRes("details.motherboard.memory");
            AddImgRes("details.motherboard.bios", "chipset");
            AddImgRes("details.motherboard.cache", "chipset");

            AddImgRes("details.multimedia");
            AddImgRes("details.multimedia.sound", "audio");

            AddImgRes("details.network");
            AddImgRes("details.network.adapters");
            AddImgRes("details.network.modems");
            AddImgRes("details.network.proxy");

            AddImgRes("details.operating_system");
            AddImgRes("details.operating_system.license");
            AddImgRes("details.operating_system.properties");

            AddImgRes("details.security");
            AddImgRes("details.security.shared_folder");
            AddImgRes("details.security.current_user");

            AddImgRes("details.software");

            AddImgRes("details.storage");
            AddImgRes("details.storage.cdrom_drives");
            AddImgRes("details.storage.floppy_drives");
            AddImgRes("details.storage.disk_drives");
            AddImgRes("details.storage.partitions");

            AddImgRes("details.human_interface","input");
            AddImgRes("details.human_interface.keyboard","keyboard");
            AddImgRes("details.human_interface.pointing","mouse");

            AddImgRes("details.ports","ports");
            AddImgRes("details.ports.serial","serial");
            AddImgRes("details.ports.parallel","parallel");
            AddImgRes("details.ports.infrared","infrared");
            AddImgRes("details.ports.ieee1394","ieee1394");

            AddImgRes("details.usb", "usb");
            AddImgRes("details.usb.controller", "usb");

            AddImgRes("details.printer","printer");
            AddImgRes("details.printer.installed","printer");
            AddImgRes("details.printer.tcpip_printer", "tcpip_printer");

            AddImgRes("details.system_dll");
            AddImgRes("details.processes");
            AddImgRes("details.system_drivers");
            AddImgRes("details.services");
            AddImgRes("details.custom.data");
            AddImgRes("pc on");
            IdxTable["pc on changed"] = CreateOverlay("pc on", "_changed",0.9f);
            ImgFileTable["pc on changed"] = ImgFile("pc on");
            IdxTable["pc on new"] = CreateOverlay("pc on", "_new");
            ImgFileTable["pc on new"] = ImgFile("pc on");
            AddImgRes("pc off");
            IdxTable["pc off changed"] = CreateOverlay("pc off", "_changed" ,0.35f);
            ImgFileTable["pc off changed"] = ImgFile("pc off");
            IdxTable["pc off new"] = CreateOverlay("pc off", "_new" ,0.35f);
            ImgFileTable["pc off new"] = ImgFile("pc off");
            AddImgRes("pc term");

            IdxTable["pc on exclam"] = CreateOverlay("pc on", "exclam",0.9f);
            ImgFileTable["pc on exclam"] = ImgFile("pc on");
            IdxTable["software exclam"] = CreateOverlay("details.software", "exclam",0.9f);
            ImgFileTable["software exclam"] = ImgFile("details.software");
            // An alias that shares the existing index instead of adding a second copy.
            IdxTable["software"] = Idx("details.software");
            ImgFileTable["software"] = ImgFile("details.software");

            AddImgRes("clients");
            AddImgRes("user");
            AddImgRes("users");
        }

        /// <summary>
        /// Adds a pair only for a key not yet indexed, taking the count before the add as the index
        /// both lists will share. If the 32-pixel add fails, the 16-pixel image is removed again so
        /// the lists stay aligned. Failures are swallowed and the result comes from Idx, which is 1
        /// for a key left unrecorded.
        /// </summary>
        private static int AddImage(string key, System.Drawing.Image img16, System.Drawing.Image img32)
        {
            try
            {
                if (!IdxTable.Contains(key))
                {
                    int idx = Icon16.Images.Count;
                    try
                    {
                        CUI.Imagelist.AddFromImage(img16, Icon16);
                    }
                    catch (Exception e1)
                    {
                        throw e1;
                    }
                    try
                    {
                        CUI.Imagelist.AddFromImage(img32, Icon32);
                    }
                    catch (Exception e2)
                    {
                        Icon16.Images.RemoveAt(idx);
                        throw e2;
                    }
                    IdxTable[key] = idx;
                }
            }
            catch
            {}
            return Idx(key);
        }

        private static void AddImgRes(string reskey)
        {
            AddImgRes(reskey, reskey);
        }

        /// <summary>
        /// The index is the current count taken before adding, which is the position the new image
        /// takes. Nothing is caught here, so a failed load or add reaches the caller with the key
        /// already recorded.
        /// </summary>
        private static void AddImgRes(string reskey, string imgname)
        {
            IdxTable[reskey] = Icon16.Images.Count;
            Bitmap bitmap;

            bitmap = new Bitmap(Assembly.GetExecutingAssembly()
                .GetManifestResourceStream("AmConsViews.ImagesAsset16." + imgname + ".png"));
            CUI.Imagelist.AddFromImage(bitmap, Icon16);

            bitmap = new Bitmap(Assembly.GetExecutingAssembly()
                .GetManifestResourceStream("AmConsViews.ImagesAsset32." + imgname + ".png"));
            CUI.Imagelist.AddFromImage(bitmap, Icon32);
            ImgFileTable[reskey] = imgname;
        }

        public static int CreateOverlay(string baseName, string overName)
        {
            return CreateOverlay(baseName, overName, 1.0f);

        }
        public static int CreateOverlay(string baseKey, string overKey, float alpha)
        {
            string key = string.Format("{0}|{1}@{2}", baseKey, overKey, alpha.ToString("0.000"));
            int existing;
            if (Idx(default(string)) != (existing = Idx(key))) return existing;

            ColorMatrix cm;
            cm = new ColorMatrix(
                new float[][]{new float[]{1,0,0,0,0},
                              new float[]{0,1,0,0,0},
                              new float[]{0,0,1,0,0},
                              new float[]{0,0,0,1,0},
                              new float[]{0,0,0,0,1}});
            // The identity matrix leaves colours unchanged; alpha at [3,3] scales each overlay
            // pixel's opacity, so 0.35 draws it at 35% of its own alpha.
            cm[3,3] = alpha;
            ImageAttributes ia = new ImageAttributes();
            ia.SetColorMatrix(cm ,ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

            string resName;
            string imgName;

            // Both pictures are loaded by image name, so an overlay on a composite key starts from
            // the plain base picture.
            imgName = ImgFile(baseKey);
            resName = "AmConsViews.ImagesAsset16." + imgName + ".png";
            Bitmap base16 = new Bitmap(Assembly.GetExecutingAssembly()
                .GetManifestResourceStream(resName));
            resName = "AmConsViews.ImagesAsset32." + imgName + ".png";
            Bitmap base32 = new Bitmap(Assembly.GetExecutingAssembly()
                .GetManifestResourceStream(resName));

            imgName = ImgFile(overKey);
            resName = "AmConsViews.ImagesAsset16." + imgName + ".png";
            Bitmap over16 = new Bitmap(Assembly.GetExecutingAssembly()
                .GetManifestResourceStream(resName));
            resName = "AmConsViews.ImagesAsset32." + imgName + ".png";
            Bitmap over32 = new Bitmap(Assembly.GetExecutingAssembly()
                .GetManifestResourceStream(resName));
            Graphics g;

            // SourceOver blends the faded overlay onto a copy of the base across the whole 16 by
            // 16 pixel area, the size Icon16 uses.
            Bitmap img16 = (Bitmap)base16.Clone();
            g = Graphics.FromImage(img16);
            g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;
            g.DrawImage(over16, new Rectangle(0,0,16,16),0,0,16,16,GraphicsUnit.Pixel, ia);
            g.Dispose();

            Bitmap img32 = (Bitmap)base32.Clone(); ;
            g = Graphics.FromImage(img32);
            g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;
            g.DrawImage(over32, new Rectangle(0, 0, 32,32), 0, 0,32,32,GraphicsUnit.Pixel, ia);
            g.Dispose();

            // Recorded before AddImage so that the composite key resolves to its base image name,
            // like the aliases added in InitializeIcons.
            ImgFileTable[key] = ImgFile(baseKey);
            int idx = AddImage(key,img16,img32);
            // AddImage copies the images into the lists, so every bitmap here can go.
            img16.Dispose();
            img32.Dispose();
            base16.Dispose();
            base32.Dispose();
            over16.Dispose();
            over32.Dispose();
            ia.Dispose();
            return idx;
        }
    }
}
