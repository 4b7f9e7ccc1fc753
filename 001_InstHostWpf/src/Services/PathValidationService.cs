/*
 * Keeps one shared install-path validator whose state is recalculated each time Path is assigned.
 * The state comes from a drive-letter syntax check, then a directory existence check, then a
 * free-space comparison with the product size taken from the loaded instruction. CreateFolder can
 * turn a missing folder into a usable one.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using InstInterface;

namespace InstHostWpf.Services
{
    public enum PathState
    {
        Correct,
        Incorrect,
        FolderNotFound,
        NotEnoughMemory
    }

    internal class PathValidationService
    {
        private static PathValidationService instance;
        /// <summary>
        /// The folder offered first: the user's programs folder.
        /// </summary>
        public static string DefaultPath => System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs");
        public bool EmptyFolderValidation { get; set; }
        private string path;
        public string Path
        {
            get { return path; }
            set
            {
                path = value;
                CurrentPathState = CalculatePathState();
            }
        }
        public PathState CurrentPathState { get; private set; }
        readonly ProductDescription productDescription;

        /// <summary>
        /// Created lazily through GetInstance, so InstructionLoader must already hold a product
        /// when GetInstance is first called. Starting from an empty path sets the state to
        /// Incorrect.
        /// </summary>
        private PathValidationService()
        {
            productDescription = InstructionLoader.GetInstance().product.ProductDescription;
            Path = String.Empty;
        }

        public static PathValidationService GetInstance()
        {
            return instance ?? (instance = new PathValidationService());
        }

        public bool CreateFolder()
        {
            // Only the FolderNotFound state is acted on. After the folder is created the state is
            // set to Correct directly, and the free-space check waits until Path is set again.
            if (CurrentPathState != PathState.FolderNotFound)
                return false;
            try
            {
                Directory.CreateDirectory(Path);
                CurrentPathState = PathState.Correct;
                return true;
            }
            catch (Exception ex)
            {
                Logger.Write(string.Empty, ex);
                return false;
            }
        }

        private PathState CalculatePathState()
        {
            try
            {
                Regex regex = new Regex(@"[\/?:*""><|]");
                // The path needs a drive-letter form: "C:\Apps" passes, while "C:/Apps", "Apps"
                // and "C:" (under three characters) are Incorrect. Backslash is not in the
                // pattern, so it is allowed after the colon.
                if (Path.Length < 3 || Path[1] != ':' || regex.IsMatch(Path.Substring(2)))
                    return PathState.Incorrect;

                if (Directory.Exists(Path))
                {
                    if (IsEnoughMemory())
                        return PathState.Correct;
                    else
                        return PathState.NotEnoughMemory;
                }

                return PathState.FolderNotFound;
            }
            catch (Exception ex)
            {
                Logger.Write("Can't calculate state for path", ex);
                return PathState.Incorrect;
            }
        }

        private bool IsEnoughMemory()
        {
            try
            {
                // Splitting "D:\Games" on the volume separator gives "D", which DriveInfo accepts
                // as a drive name.
                var disk = new DriveInfo(Path.Split(new[] { System.IO.Path.VolumeSeparatorChar.ToString() }, StringSplitOptions.RemoveEmptyEntries)[0]);
                // Free bytes are cut to whole mebibytes and must exceed ProductSize. With 5 GiB
                // free the value is 5120, so a ProductSize of 5120 fails.
                if ((disk.AvailableFreeSpace / 1048576) <= productDescription.ProductSize)
                    return false;

                return true;
            }
            catch (Exception ex)
            {
                Logger.Write("Failed checking if there's enough space for installation", ex);
                return false;
            }
        }
    }
}
