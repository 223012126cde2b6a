/*
 * Displays a single 42-by-42 avatar image inside a panel; SetAuthor passes a user name to that
 * image.
 */
using Avalonia.Controls;
using AppUiFramework.Controls;

namespace PlasticAvalonia.WorkspaceWindow.Views.Annotate
{
    internal class AnnotateAuthorView : Panel
    {
        internal AnnotateAuthorView()
        {
            BuildComponents();
        }

        internal void SetAuthor(string owner)
        {
            // The constructor always builds mAvatarImage first, so it is set by the time this
            // runs.
            mAvatarImage.UserName = owner;
        }

        void BuildComponents()
        {
            mAvatarImage = new AvatarImage()
            {
                Width = IMAGE_SIZE,
                Height = IMAGE_SIZE,
            };

            Children.Add(mAvatarImage);
        }

        static double IMAGE_SIZE = 42;

        AvatarImage mAvatarImage;
    }
}
