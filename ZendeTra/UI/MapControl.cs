/*
 * Holds a two-state button's pair of bitmaps and its screen rectangle. Setting ButtonPosition
 * chooses which bitmap Image returns, and a new control starts Up.
 */
using System.Drawing;

namespace ZendeTra.UI
{
    public class MapControl
    {
        private Bitmap mUpImage;
        private Bitmap mDownImage;
        private Rectangle mScreenPosition;
        private ButtonPosition mPosition;


        /// <summary>
        /// The bitmaps are stored as given, with no null check, so Image can return null if the
        /// matching argument was null.
        /// </summary>
        public MapControl(Bitmap upImage, Bitmap downImage, Rectangle screenPosition)
        {
            this.mUpImage = upImage;
            this.mDownImage = downImage;
            this.mScreenPosition = screenPosition;
            this.mPosition = ButtonPosition.Up;
        }

        /// <summary>
        /// Gets the image that corresponds to the current button position
        /// </summary>
        public Bitmap Image
        {
            get
            {
                // Any value other than Up selects mDownImage; with this two-member enum, that
                // means Down.
                if (this.mPosition == ButtonPosition.Up)
                {
                    return this.mUpImage;
                }
                else
                {
                    return this.mDownImage;
                }
            }
        }

        /// <summary>
        /// The location of the control in screen coordinates
        /// </summary>
        public Rectangle ScreenPosition
        {
            get
            {
                return this.mScreenPosition;
            }
            // The rectangle is a struct, so callers get and replace a copy. Changing a field of
            // the returned value does not move the control.
            set
            {
                this.mScreenPosition = value;
            }
        }

        /// <summary>
        /// Write-only: callers set the state and see its effect only through Image.
        /// </summary>
        public ButtonPosition ButtonPosition
        {
            set
            {
                this.mPosition = value;
            }
        }
    }

    public enum ButtonPosition
    {
        Up,
        Down
    }
}
