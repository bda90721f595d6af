/*
 * Supplies a direction arrow image. Each instance loads sixteen bitmaps embedded in the assembly
 * and returns the one matching the VelocityDirection last set. It also keeps a screen rectangle
 * and a 32 by 32 position rectangle. The position is recentred in the screen rectangle whenever
 * that rectangle is given, either through the constructor or through the ScreenRectangle setter.
 * Callers set Direction and then read DirectionArrow and ScreenPosition.
 */
using System.Drawing;
using System.Reflection;

using ZendeTra.GPS;

namespace ZendeTra.UI
{
    public class Arrow
    {
        /// <summary>
        /// Prefix of every resource name read in loadImages. It has to equal the prefix under which
        /// the images are embedded in the assembly, or no bitmap loads.
        /// </summary>
        private const string M_NAMESPACE = "ZendeTra";

        #region Fields

        

        /// <summary>
        /// Position of the arrow in screen coordinates. The constructor and the ScreenRectangle
        /// setter centre it, but the ScreenPosition setter can move it anywhere.
        /// </summary>
        private Rectangle mScreenPosition;
        private Rectangle mScreenRectangle;

        /// <summary>
        /// Static and shared by all instances; the centring formula and the Size property both read
        /// it.
        /// </summary>
        private static Size mSize = new Size(32, 32);
        /// <summary>
        /// There is one bitmap per case in DirectionArrow, and each stays null only until
        /// loadImages runs in the constructor.
        /// </summary>
        private Bitmap mArrow0 = null;
        private Bitmap mArrow22_5 = null;
        private Bitmap mArrow45 = null;
        private Bitmap mArrow67_5 = null;
        private Bitmap mArrow90 = null;
        private Bitmap mArrow112_5 = null;
        private Bitmap mArrow135 = null;
        private Bitmap mArrow157_5 = null;
        private Bitmap mArrow180 = null;
        private Bitmap mArrow202_5 = null;
        private Bitmap mArrow225 = null;
        private Bitmap mArrow247_5 = null;
        private Bitmap mArrow270 = null;
        private Bitmap mArrow292_5 = null;
        private Bitmap mArrow315 = null;
        private Bitmap mArrow337_5 = null;

        /// <summary>
        /// Written only through Direction. Before the first set it holds the enum's default value,
        /// and DirectionArrow maps any value it does not list to mArrow0.
        /// </summary>
        private VelocityDirection mDirection;

        #endregion

        #region Constructors
        /// <summary>
        /// Creates new instance of Arrow class.
        /// </summary>
        /// <param name="screenRectangle">Size of available Pocket PC screen space.</param>
        public Arrow(Rectangle screenRectangle)
        {
            // Centres a 32 by 32 box with integer division. For a 240 by 294 screen, X = 120 - 16
            // = 104 and Y = 147 - 16 = 131; an odd width such as 241 rounds down to the same 104.
            // The ScreenRectangle setter repeats this formula, and the two must stay in step.
            this.mScreenPosition = new Rectangle(screenRectangle.Width / 2 - mSize.Width / 2, 
                screenRectangle.Height / 2 - mSize.Height / 2, mSize.Width, mSize.Height);

            this.mScreenRectangle = screenRectangle;

            loadImages();
        }
        #endregion


        #region Private Methods
        /// <summary>
        /// Each image is read from the executing assembly's manifest resources under the
        /// M_NAMESPACE prefix. If a name is not found, the stream is null and the Bitmap
        /// constructor throws, so constructing an Arrow fails. Every instance loads its own copies
        /// of all sixteen images.
        /// </summary>
        private void loadImages()
        {
            this.mArrow0 = new Bitmap(
                Assembly.GetExecutingAssembly()
                .GetManifestResourceStream(M_NAMESPACE  + ".Images.Arrow0.bmp"));
            this.mArrow22_5 = new Bitmap(
                Assembly.GetExecutingAssembly()
                .GetManifestResourceStream(M_NAMESPACE  + ".Images.Arrow22_5.bmp"));
            this.mArrow45 = new Bitmap(
                Assembly.GetExecutingAssembly()
                .GetManifestResourceStream(M_NAMESPACE  + ".Images.Arrow45.bmp"));
            this.mArrow67_5 = new Bitmap(
                Assembly.GetExecutingAssembly()
                .GetManifestResourceStream(M_NAMESPACE  + ".Images.Arrow67_5.bmp"));
            this.mArrow90 = new Bitmap(
                Assembly.GetExecutingAssembly()
                .GetManifestResourceStream(M_NAMESPACE  + ".Images.Arrow90.bmp"));
            this.mArrow112_5 = new Bitmap(
                Assembly.GetExecutingAssembly()
                .GetManifestResourceStream(M_NAMESPACE  + ".Images.Arrow112_5.bmp"));
            this.mArrow135 = new Bitmap(
                Assembly.GetExecutingAssembly()
                .GetManifestResourceStream(M_NAMESPACE  + ".Images.Arrow135.bmp"));
            this.mArrow157_5 = new Bitmap(
                Assembly.GetExecutingAssembly()
                .GetManifestResourceStream(M_NAMESPACE  + ".Images.Arrow157_5.bmp"));
            this.mArrow180 = new Bitmap(
                Assembly.GetExecutingAssembly()
                .GetManifestResourceStream(M_NAMESPACE  + ".Images.Arrow180.bmp"));
            this.mArrow202_5 = new Bitmap(
                Assembly.GetExecutingAssembly()
                .GetManifestResourceStream(M_NAMESPACE  + ".Images.Arrow202_5.bmp"));
            this.mArrow225 = new Bitmap(
                Assembly.GetExecutingAssembly()
                .GetManifestResourceStream(M_NAMESPACE  + ".Images.Arrow225.bmp"));
            this.mArrow247_5 = new Bitmap(
                Assembly.GetExecutingAssembly()
                .GetManifestResourceStream(M_NAMESPACE  + ".Images.Arrow247_5.bmp"));
            this.mArrow270 = new Bitmap(
                Assembly.GetExecutingAssembly()
                .GetManifestResourceStream(M_NAMESPACE  + ".Images.Arrow270.bmp"));
            this.mArrow292_5 = new Bitmap(
                Assembly.GetExecutingAssembly()
                .GetManifestResourceStream(M_NAMESPACE  + ".Images.Arrow292_5.bmp"));
            this.mArrow315 = new Bitmap(
                Assembly.GetExecutingAssembly()
                .GetManifestResourceStream(M_NAMESPACE  + ".Images.Arrow315.bmp"));
            this.mArrow337_5 = new Bitmap(
                Assembly.GetExecutingAssembly()
                .GetManifestResourceStream(M_NAMESPACE  + ".Images.Arrow337_5.bmp"));
        }
        #endregion

        #region Properties
        public VelocityDirection Direction
        {
            set { this.mDirection = value; }
        }

        public Bitmap DirectionArrow
        {
            get
            {
                // The sixteen named directions map in order around the circle, starting with N on
                // mArrow0. Any other value also falls back to mArrow0.
                switch (this.mDirection)
                {
                    case VelocityDirection.N:
                        return this.mArrow0;
                    case VelocityDirection.NNE:
                        return this.mArrow22_5;
                    case VelocityDirection.NE:
                        return this.mArrow45;
                    case VelocityDirection.ENE:
                        return this.mArrow67_5;
                    case VelocityDirection.E:
                        return this.mArrow90;
                    case VelocityDirection.ESE:
                        return this.mArrow112_5;
                    case VelocityDirection.SE:
                        return this.mArrow135;
                    case VelocityDirection.SSE:
                        return this.mArrow157_5;
                    case VelocityDirection.S:
                        return this.mArrow180;
                    case VelocityDirection.SSW:
                        return this.mArrow202_5;
                    case VelocityDirection.SW:
                        return this.mArrow225;
                    case VelocityDirection.WSW:
                        return this.mArrow247_5;
                    case VelocityDirection.W:
                        return this.mArrow270;
                    case VelocityDirection.WNW:
                        return this.mArrow292_5;
                    case VelocityDirection.NW:
                        return this.mArrow315;
                    case VelocityDirection.NNW:
                        return this.mArrow337_5;
                    default:
                        return this.mArrow0;
                }
            }
        }

        /// <summary>
        /// Static, so the arrow size can be read without an instance.
        /// </summary>
        public static Size Size
        {
            get { return mSize; }
        }

        public Rectangle ScreenPosition
        {
            get
            {
                return this.mScreenPosition;
            }
            // The new position is not checked against ScreenRectangle, and the next
            // ScreenRectangle assignment replaces it with the centred position.
            set
            {
                this.mScreenPosition = value;
            }
        }

        public Rectangle ScreenRectangle
        {
            get
            {
                return this.mScreenRectangle;
            }
            set
            {
                // The field is stored first because the centring below reads the field, not the
                // incoming value.
                this.mScreenRectangle = value;
                this.mScreenPosition = new Rectangle(this.mScreenRectangle.Width / 2 - mSize.Width / 2,
                    this.mScreenRectangle.Height / 2 - mSize.Height / 2, mSize.Width, mSize.Height);
            }
        }
        #endregion
    }
}
