/*
 * Turns fan art and executable icons into PNG files in a repository folder, named after the game
 * ID, and picks a light and a dark color from each saved picture. The public methods load or build
 * a picture: a local file, a download, or an icon drawn onto a blank canvas. Most then hand it to
 * relocateFanArt, which caps its size, saves it, computes the colors and disposes it.
 * ProcessExecutableIcon instead saves its small icon directly, with no resize and no colors. Most
 * failures are logged and reported through the return value, but the Image.FromFile calls in the
 * two fan art methods sit outside any try, so errors there reach the caller.
 */
using SOLRATRA.TelemetryClientWin32;
using GameLibrary.Common;
using GameLibrary.Common.Classes;
using GameLibrary.Common.Enums;
using GameLibrary.Helpers.Classes;
using SOLRATRA.NetTools;
using SOLRATRA.NetTools.Classes;
using SOLRATRA.NetTools.Helpers;
using System;
using System.Drawing;
using System.IO;
using GameLibrary.IconExtractor;
using SOLRATRA.NetTools.Factories;

namespace GameLibrary.Domain.Classes
{
    public static class FanArtProcessor
    {
        /// <summary>
        /// Shared logger from the factory; every use goes through ?. so a null instance only
        /// silences logging.
        /// </summary>
        private readonly static ILogger logger = LoggerFactory.LoggerInstance;

        /// <summary>
        /// Picks a source picture for a game's metadata: the provider's local file if it exists,
        /// replaced by a download from FanArtUrl when the rule below allows it, then saves it as
        /// &lt;ID&gt;.png in the repository. Returns PartialMetadata and sets game.FanArtPath on
        /// success, and NotScrapeableMetadata when no picture was obtained or saving failed. The
        /// out colors start as Empty, but once relocateFanArt runs they hold its white and black
        /// defaults or the dominant colors, even when it fails.
        /// </summary>
        public static MetadataStatus ProcessMetadataFanArt(IGameData game, string fanArtRepositoryPath, out SerializableColor lightColor, out SerializableColor darkColor)
        {
            lightColor = SerializableColor.Empty;
            darkColor = SerializableColor.Empty;

            string sanitizedPath = null;
            Image image = null;

            if (!string.IsNullOrEmpty(game.ProviderFanArtPath) && File.Exists(game.ProviderFanArtPath))
            {
                // The target path is set here so a local picture can be saved even when no URL is
                // given.
                PathHelper.CombinePath(new string[] { fanArtRepositoryPath, game.ID + ".png" }, out sanitizedPath);
                image = Image.FromFile(game.ProviderFanArtPath);
            }

            if (!string.IsNullOrEmpty(game.FanArtUrl))
            {
                // A downloaded picture replaces the local one when there is no local picture or
                // when the local one is landscape (wider than tall); a failed download keeps it.
                if (image == null || image.Width > image.Height)
                {
                    // Computed again with the same arguments so the path is also set when there is
                    // no local file.
                    PathHelper.CombinePath(new string[] { fanArtRepositoryPath, game.ID + ".png" }, out sanitizedPath);
                    retrieveImageFromUrl(game.FanArtUrl, out Image downloadedImage);
                    if (downloadedImage != null)
                    {
                        image?.Dispose();
                        image = downloadedImage;
                    }
                }
            }

            // Example: a local 600x900 portrait plus a URL skips the download, and the local image
            // is saved as <ID>.png.
            if (image != null && !string.IsNullOrEmpty(sanitizedPath))
            {
                if (relocateFanArt(image, sanitizedPath, out lightColor, out darkColor))
                {
                    // Only the file name is stored; the repository folder is not part of it.
                    game.FanArtPath = Path.GetFileName(sanitizedPath);
                    return MetadataStatus.PartialMetadata;
                }
            }

            return MetadataStatus.NotScrapeableMetadata;
        }
        
        /// <summary>
        /// Copies a user-chosen picture into the repository as &lt;gameID&gt;.png through
        /// relocateFanArt. Returns false without touching the repository when the path is empty or
        /// the file is missing. It builds the target with Path.Combine rather than
        /// PathHelper.CombinePath.
        /// </summary>
        public static bool ProcessFanArt(string gameID, string fanArtPath, string fanArtRepositoryPath, out SerializableColor lightColor, out SerializableColor darkColor)
        {
            lightColor = SerializableColor.Empty;
            darkColor = SerializableColor.Empty;

            if (string.IsNullOrEmpty(fanArtPath) || !File.Exists(fanArtPath))
            {
                return false;
            }

            string targetCoverPath = Path.Combine(fanArtRepositoryPath, gameID + ".png");

            var image = Image.FromFile(fanArtPath);

            try
            {
                return relocateFanArt(image, targetCoverPath, out lightColor, out darkColor);
            }
            finally
            {
                image?.Dispose();
            }
        }

        /// <summary>
        /// Builds fan art from an executable's icon, drawn at 256x256 and centred on a 356x500
        /// canvas, then saves it as &lt;gameID&gt;-icon.png and computes its colors. Since neither
        /// side exceeds 500, relocateFanArt saves it without resizing. iconPath gets the bare file
        /// name only on success; any exception is logged and yields false.
        /// </summary>
        public static bool ProcessExecutableFanArt(string gameID, string executablePath, string repositoryPath, out SerializableColor lightColor, out SerializableColor darkColor, out string iconPath)
        {
            lightColor = SerializableColor.Empty;
            darkColor = SerializableColor.Empty;
            iconPath = null;

            if (executablePath == null || string.IsNullOrEmpty(executablePath) || !File.Exists(executablePath))
            {
                return false;
            }

            Bitmap image = null;

            try
            {
                image = extractLargeIconFromExecutable(executablePath);

                if (image != null)
                {
                    // The path is used only if CombinePath reports success; otherwise the method
                    // falls through to false.
                    if (PathHelper.CombinePath(new string[] { repositoryPath, gameID + "-icon.png" }, out string targetIconPath))
                    {
                        if (relocateFanArt(image, targetIconPath, out lightColor, out darkColor))
                        {
                            iconPath = Path.GetFileName(targetIconPath);
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger?.WriteError("FanArtProcessor.ProcessExecutableFanArt Error", null, ex.ToString());
            }
            finally
            {
                image?.Dispose();

                GC.Collect();
            }

            return false;
        }

        /// <summary>
        /// Saves the executable's associated icon, drawn at 64x64 on an 86x120 canvas, straight to
        /// &lt;gameID&gt;-icon.png. Unlike ProcessExecutableFanArt it skips relocateFanArt, so no
        /// colors are computed and nothing is resized. Both methods write the same file name, so
        /// whichever runs last wins.
        /// </summary>
        public static bool ProcessExecutableIcon(string gameID, string executablePath, string repositoryPath, out string iconPath)
        {
            iconPath = null;

            if (executablePath == null || string.IsNullOrEmpty(executablePath) || !File.Exists(executablePath))
            {
                return false;
            }

            Bitmap image = null;

            try
            {
                image = extractSmallIconFromExecutable(executablePath);

                if (image != null)
                {
                    if (PathHelper.CombinePath(new string[] { repositoryPath, gameID + "-icon.png" }, out string sanitizedPath))
                    {
                        image.Save(sanitizedPath, System.Drawing.Imaging.ImageFormat.Png);

                        iconPath = Path.GetFileName(sanitizedPath);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                logger?.WriteError("FanArtProcessor.ProcessExecutableIcon Error", null, ex.ToString());
            }
            finally
            {
                image?.Dispose();

                GC.Collect();
            }

            return false;
        }

        /// <summary>
        /// Saves image as PNG at targetFanArtPath. When either side exceeds 500 pixels it first
        /// shrinks the image through BitmapHelper.ResizeImage with a 500 by 500 bound. It then
        /// takes the light and dark colors from BitmapHelper.GetDominantColors on that bitmap. The
        /// colors default to white and black, which remain if saving or color extraction throws;
        /// the error is logged and false is returned. Example: a 1920x1080 picture is resized
        /// before saving, while a 400x300 one is saved as is.
        /// </summary>
        private static bool relocateFanArt(Image image, string targetFanArtPath, out SerializableColor lightColor, out SerializableColor darkColor)
        {
            lightColor = BitmapHelper.ColorSerializable(System.Drawing.Color.White);
            darkColor = BitmapHelper.ColorSerializable(System.Drawing.Color.Black);
            Bitmap bitmap = null;

            try
            {
                // The cast throws for an Image that is not a Bitmap, and the catch turns that into
                // false.
                bitmap = (Bitmap)image; 

                if (image.Width > 500 || image.Height > 500)
                {
                    bitmap = BitmapHelper.ResizeImage(bitmap, 500, 500, true);
                }

                if (bitmap != null)
                {
                    bitmap.Save(targetFanArtPath, System.Drawing.Imaging.ImageFormat.Png);

                    var colors = BitmapHelper.GetDominantColors(bitmap);

                    lightColor = colors.Item1;
                    darkColor = colors.Item2;
                }
            }
            catch (Exception ex)
            {
                logger?.WriteError($"relocateFanArt Error: {ex.ToString()}", null, null);
                return false;
            }
            finally
            {
                // This disposes the caller's image too, resized or not; callers must not use the
                // image after this call.
                bitmap?.Dispose();
                image?.Dispose();

                GC.Collect();
            }

            return true;
        }

        /// <summary>
        /// Downloads url through the system proxy, using the current user's default credentials,
        /// and returns a decoded copy in image. On a web error, a null stream or any other failure,
        /// image stays null and the error is logged under the ProcessMetadataFanArt name.
        /// </summary>
        private static void retrieveImageFromUrl(string url, out Image image)
        {
            image = null;
            try
            {
                using (var webClient = new WebDownload(15000))
                {
                    var proxy = System.Net.WebRequest.GetSystemWebProxy();

                    proxy.Credentials = System.Net.CredentialCache.DefaultCredentials;

                    webClient.Proxy = proxy;

                    using (var input = webClient.OpenRead(url))
                    {
                        if (input == null)
                        {
                            return;
                        }

                        // GDI+ may read the stream for as long as the image lives, so the picture
                        // is copied before the stream is closed.
                        using (Image streamImage = Image.FromStream(input))
                        {
                            image = new Bitmap(streamImage);
                        }
                        input.Close();
                    }
                }
            }
            catch (System.Net.WebException ex)
            {//Trying to open nonexistent web page 
                logger?.WriteError($"FanArtProcessor.ProcessMetadataFanArt Error opening: {url}", null, ex.ToString());
            }
            catch (Exception ex)
            {
                logger?.WriteError("FanArtProcessor.ProcessMetadataFanArt Error:", null, ex.ToString());
            }
        }
        
        /// <summary>
        /// Gets an icon by first trying IconHelper.ExtractBestFitIcon for index 0 at 128x128, then
        /// IconHelper.GetAssociatedLargeIcon. Errors in the fallback and in drawing are swallowed.
        /// Returns null when no icon was found; otherwise it returns a new 356x500 bitmap that the
        /// caller must dispose.
        /// </summary>
        private static Bitmap extractLargeIconFromExecutable(string executablePath)
        {
            Bitmap bitmapIcon = null;
            Bitmap bitmapIconLarge = null;
            System.Drawing.Icon icon = null;

            try
            {
                icon = IconHelper.ExtractBestFitIcon(executablePath, 0, new Size(128, 128));
            }
            catch (Exception ex)
            {
                logger?.WriteError($"extractLargeIconFromExecutable Error: {ex.ToString()}", null, null);
            }

            try
            {
                if (icon == null)
                {
                    icon = IconHelper.GetAssociatedLargeIcon(executablePath);
                }
            }
            catch (Exception)
            {
            }

            try
            {
                if (icon != null)
                {
                    bitmapIcon = icon.ToBitmap();

                    bitmapIconLarge = new Bitmap(356, 500);
                    using (Graphics graphics = Graphics.FromImage(bitmapIconLarge))
                    {
                        // Centres the 256x256 drawing: x = 178 - 128 = 50 and y = 250 - 128 = 122;
                        // negative offsets would be clamped to 0.
                        int x = bitmapIconLarge.Width / 2 - 128;
                        int y = bitmapIconLarge.Height / 2 - 128;
                        graphics.DrawImage(bitmapIcon, x > 0 ? x : 0, y > 0 ? y : 0, 256, 256);
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                bitmapIcon?.Dispose();
                icon?.Dispose();

                GC.Collect();
            }

            return bitmapIconLarge;
        }

        /// <summary>
        /// Uses only Icon.ExtractAssociatedIcon, with no fallback; errors are logged and null is
        /// returned.
        /// </summary>
        private static Bitmap extractSmallIconFromExecutable(string executablePath)
        {
            Bitmap bitmapIcon = null;
            Bitmap bitmapIconSmall = null;
            try
            {
                System.Drawing.Icon iconForFile = System.Drawing.Icon.ExtractAssociatedIcon(executablePath);

                if (iconForFile != null)
                {
                    bitmapIcon = iconForFile.ToBitmap();
                    iconForFile.Dispose();

                    bitmapIconSmall = new Bitmap(86, 120);
                    using (Graphics graphics = Graphics.FromImage(bitmapIconSmall))
                    {
                        // x = 43 - 32 = 11 and y = 60 - 32 = 28, which centres a 64x64 drawing on
                        // the 86x120 canvas.
                        int x = bitmapIconSmall.Width / 2 - 32;
                        int y = bitmapIconSmall.Height / 2 - 32;
                        graphics.DrawImage(bitmapIcon, x > 0 ? x : 0, y > 0 ? y : 0, 64, 64);
                    }
                }
            }
            catch (Exception ex)
            {
                logger?.WriteError($"getIconFromExecutable Error: {ex.ToString()}", null, null);
            }
            finally
            {
                bitmapIcon?.Dispose();

                GC.Collect();
            }

            return bitmapIconSmall;
        }        
    }
}
