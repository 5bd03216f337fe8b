// Stand-in for Plugin.Media (Xam.Plugin.Media): the media service the app registers and never calls.
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new MediaImplementation();

        private class MediaImplementation : IMedia
        {
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
    }
}
