using System.IO;

namespace VeltaDex.Image
{
    public partial class VELVOVOMultifile
    {
        /// <summary>
        /// Loads the global preview bitmap of size bytes stored at offset; a block without a
        /// bitmap leaves no preview.
        /// </summary>
        protected void GetGlobalPreview(FileStream stream, long offset, long size)
        {
            if (globalPreview != null)
            {
                globalPreview.Dispose();
            }
            globalPreview = VELVOVOFile2.ReadPreviewBitmap(stream, offset, size);
        }
    }
}
