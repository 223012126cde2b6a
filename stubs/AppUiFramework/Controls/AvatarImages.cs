// Stand-in for the AppUiFramework UI toolkit: builds a user's avatar of a given size.
namespace AppUiFramework.Controls
{
    public static class AvatarImages
    {
        public static AvatarImage Create(string userName, int size)
        {
            return new AvatarImage { UserName = userName, Width = size, Height = size };
        }
    }
}
