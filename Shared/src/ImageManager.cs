/*
 * Keeps a process-wide, name-keyed cache of frozen WPF bitmaps read from one folder. It hands out
 * ImageObj wrappers that can split a strip into state frames. LoadImages fills the cache and must
 * run before any search finds a real image. SearchImageObj looks names up ignoring case and
 * extension, and falls back to a transparent placeholder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Shared
{
    /// <summary>
    /// Images of the user interface, loaded by file name from the image folder. A name with no
    /// file gives a blank placeholder.
    /// </summary>
    public sealed class ImageManager
    {
        /// <summary>
        /// Keys are file names without extension, compared ignoring case, so "Play" and "play.png"
        /// reach the same entry.
        /// </summary>
        Dictionary<string, ImageObj> images = new Dictionary<string, ImageObj>(StringComparer.OrdinalIgnoreCase);

        #region SINGLETON

        static ImageManager instance = null;
        static readonly object padlock = new object();
        public static ImageManager Instance
        {
            get
            {
                // Every read of Instance takes the lock, so a single manager is created even under
                // concurrent first calls.
                lock (padlock)
                {
                    if (instance == null)
                    { instance = new ImageManager(); }
                    return instance;
                }
            }
        }

        #endregion

        // path empty: the image folder beside the program
        public void LoadImages(string path)
        {
            if (string.IsNullOrEmpty(path))
                path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Defines.FOLDERNAME_IMAGE_DEFAULT);

            // The cache is cleared before the folder check, so a missing folder leaves it empty
            // and every later search yields a placeholder.
            images.Clear();
            if (!Directory.Exists(path))
                return;

            // Reads top-level files only; two files differing only in extension share a key, and
            // the one read last wins.
            foreach (string file in Directory.GetFiles(path))
            {
                string ext = Path.GetExtension(file).ToLowerInvariant();
                if (ext != ".png" && ext != ".bmp" && ext != ".jpg" && ext != ".gif" && ext != ".ico")
                    continue;
                try
                {
                    BitmapImage bmp = new BitmapImage();
                    bmp.BeginInit();
                    // OnLoad reads the whole file during EndInit, and Freeze makes the bitmap
                    // usable from any thread.
                    bmp.CacheOption = BitmapCacheOption.OnLoad;
                    bmp.UriSource = new Uri(file, UriKind.Absolute);
                    bmp.EndInit();
                    bmp.Freeze();
                    images[Path.GetFileNameWithoutExtension(file)] = new ImageObj(bmp);
                }
                catch (Exception ex)
                {
                    // An unreadable file is logged and skipped, and loading goes on with the next
                    // file.
                    LogManager.Instance?.OutDebugString(file + ": " + ex.Message, false);
                }
            }
        }

        // bAddMissing: keep the placeholder of a missing name for the next searches
        public ImageObj SearchImageObj(string name, bool bAddMissing)
        {
            if (string.IsNullOrWhiteSpace(name))
                return null;

            // Drops folder and extension, so "img/stop.bmp" looks up "stop".
            string key = Path.GetFileNameWithoutExtension(name);
            ImageObj obj;
            if (!images.TryGetValue(key, out obj))
            {
                obj = new ImageObj(null);
                if (bAddMissing)
                    images[key] = obj;
            }
            return obj;
        }
    }

    /// <summary>
    /// One image; CroppedImage cuts it into equal side-by-side frames, one per state.
    /// </summary>
    public class ImageObj
    {
        BitmapSource image;
        ImageSource[] states;

        public ImageObj(BitmapSource _image)
        {
            if (_image == null)
            {
                // One 96-dpi Bgra32 pixel whose four zero bytes give alpha zero, so it draws
                // transparent.
                _image = BitmapSource.Create(1, 1, 96, 96, PixelFormats.Bgra32, null, new byte[4], 4);
                _image.Freeze();
            }
            image = _image;
            states = new ImageSource[] { image };
        }

        public void CroppedImage(uint num_states)
        {
            // Frame width uses integer division: 100 px with 3 states gives 33, leaving the last
            // pixel column unused. Math.Max avoids dividing by zero.
            int width = image.PixelWidth / (int)Math.Max(1u, num_states);
            // More states than pixels, such as the 1 px placeholder with 2 states, keeps the
            // single full image.
            if (num_states <= 1 || width == 0)
            {
                states = new ImageSource[] { image };
                return;
            }

            states = new ImageSource[num_states];
            for (int i = 0; i < num_states; i++)
            {
                CroppedBitmap frame = new CroppedBitmap(image, new System.Windows.Int32Rect(i * width, 0, width, image.PixelHeight));
                frame.Freeze();
                states[i] = frame;
            }
        }

        public ImageSource GetImgState(uint state)
        {
            // An out-of-range state gives null, as does any state above 0 when no split was made.
            return (state < states.Length) ? states[state] : null;
        }
    }
}
