/*
 * Declares sharing, media picking, gallery and image resizing calls; only CopyImgToMdaDirectory
 * returns a Task.
 */
using System.IO;
using System.Threading.Tasks;

namespace Elsavan.Core.Contracts
{
    public interface IShareable
    {
        void ShareText(string text);

        void SharePhoto(string text, string imagePath);

        void PickMedia();

        /// <summary>
        /// The width and height overloads take two floats, and the percent overloads take one
        /// double, so argument count separates them.
        /// </summary>
        byte[] ResizeImage(byte[] imageData, float width, float height);

        byte[] ResizeImage(Stream imageData, float width, float height);

        byte[] ResizeImage(byte[] imageData, double percent);

        byte[] ResizeImage(Stream imageData, double percent);

        byte[] ResizeImage(string filename, double percent);

        void OpenInGallery(string path);

        Task CopyImgToMdaDirectory(string path);
    }
}
