using System.Drawing;

namespace Mimera.Common.Installation.Forms.Layout
{
    /// <summary>
    /// The shared palette for the setup screens. Entries with an alpha below 255 are meant to be
    /// drawn over a background or flattened with ConvertRgba2Rgb.
    /// </summary>
    public static class Colors
    {
        public static readonly Color ApplicationBackColor = System.Drawing.Color.FromArgb(0xE7, 0xEC, 0xEF); // Grey90, Percent8;		
        public static readonly Color HeaderBackColor = System.Drawing.Color.FromArgb(0x15, 0x29, 0x38); // Blue40, Percent20;
        public static readonly Color HeaderForeColor = System.Drawing.Color.FromArgb(0xCC, 0xFF, 0xFF, 0xFF); // White, Percent80;
        public static readonly Color HeaderAccentBackColor = System.Drawing.Color.FromArgb(0x2F, 0x41, 0x4F); // Blue20, Percent85;
        public static readonly Color HeaderAccentForeColor = System.Drawing.Color.FromArgb(0x99, 0xff, 0xff, 0xff); // White, Percent60;
        public static readonly Color HeaderDisabledForeColor = Color.FromArgb(0x66, 0xFF, 0xFF, 0xFF); // White, Percent40;
        public static readonly Color ToolbarForeColor = System.Drawing.Color.FromArgb(0x15, 0x29, 0x38); // Blue40, Percent20;		
        public static readonly Color ToolbarBackColor = System.Drawing.Color.FromArgb(0xb1, 0xbb, 0xc3); // Gray60, Percent16;		
        public static readonly Color ToolbarHoverBackColor = System.Drawing.Color.FromArgb(0x8A, 0x94, 0x9C); // Grey60, Percent24;		
        public static readonly Color ToolbarPressedBackColor = System.Drawing.Color.FromArgb(0x5C, 0x6A, 0x74); // Grey40, Percent28;		
        public static readonly Color StatusbarBackColor = System.Drawing.Color.FromArgb(0x5a, 0x6a, 0x77); // Gray40, Percent16;		
        public static readonly Color TitleForeColor = System.Drawing.Color.FromArgb(0xff, 0xff, 0xff); // White, Percent100;		
        public static readonly Color TextForeColor = System.Drawing.Color.FromArgb(0xCC, 0xFF, 0xFF, 0xFF); // White, Percent80;
        public static readonly Color NormalBackColor = System.Drawing.Color.FromArgb(0xE7, 0xEC, 0xEF); //Grey90, Percent8;        
        public static readonly Color NormalForeColor = System.Drawing.Color.FromArgb(0x15, 0x29, 0x38); // Blue40, Percent20;
        public static readonly Color NormalBorder = System.Drawing.Color.FromArgb(0xb1, 0xbb, 0xc3); // Gray60, Percent16;        
        public static readonly Color DarkBorder = System.Drawing.Color.FromArgb(0x64, 0x64, 0x64);

        /// <summary>
        /// Border paints a hovered window button in this color.
        /// </summary>
        public static readonly Color SelectedBackColor = System.Drawing.Color.FromArgb(0x34, 0x63, 0x78); // Blue60, Percent12;		
        public static readonly Color SelectedForeColor = System.Drawing.Color.FromArgb(0xff, 0xff, 0xff); // White, Percent100;		
        /// <summary>
        /// Border paints a pressed window button in this color.
        /// </summary>
        public static readonly Color HoverBackColor = System.Drawing.Color.FromArgb(0xA7, 0xBB, 0xC5); // Grey40, Percent24;		
        public static readonly Color HoverForeColor = System.Drawing.Color.FromArgb(0x15, 0x29, 0x38); // Blue40, Percent20;
        public static readonly Color ShadowColor = System.Drawing.Color.FromArgb(0x59, 0x18, 0x2A, 0x39); // Grey20, Percent35;
                    
        public static readonly Color PanelBackColor = Color.FromArgb(0xF8, 0xF9, 0xFA);
        public static readonly Color ControlBackColor = Color.FromArgb(0xF8, 0xF9, 0xFA);

        public static readonly Color ButtonForeColor = Color.FromArgb(0xFF, 0xFF, 0xFF); // White, Percent100
        public static readonly Color ButtonBackColor = Color.FromArgb(0x8A, 0x94, 0x9C); // Grey60, Percent24
        public static readonly Color ButtonHoverBackColor = Color.FromArgb(0xCC, 0x36, 0x47, 0x56); // Blue20, Percent80
        public static readonly Color ButtonPressedBackColor = Color.FromArgb(0x44, 0x49, 0x4D); // Grey10, Percent24
        public static readonly Color ButtonFocusedBorderColor = Color.FromArgb(0x00, 0xD9, 0xFF); // Cyan50, Percent100

        public static readonly Color PrimaryButtonFocusedBorderColor = Color.FromArgb(0x00, 0xD9, 0xFF); // Cyan50, Percent100
        public static readonly Color PrimaryButtonForeColor = Color.FromArgb(0xFF, 0xFF, 0xFF); // White, Percent100
        public static readonly Color PrimaryButtonBackColor = Color.FromArgb(0x00, 0x7A, 0xCC); // Cyan60, Percent32
        public static readonly Color PrimaryButtonHoverBackColor = Color.FromArgb(0x00, 0x5C, 0x99); // Cyan20, Percent80
        public static readonly Color PrimaryButtonPressedBackColor = Color.FromArgb(0x00, 0x3D, 0x66); // Cyan30, Percent56

        public static readonly Color ButtonDisabledBackColor = Color.FromArgb(0xB6, 0xC3, 0xCC); // Grey100, Percent32
        
        /// <summary>
        /// Static fields initialize in declaration order, so these copies must stay below the
        /// colors they read; placed above them, they would read unset values.
        /// </summary>
        public static readonly Color ServiceToolDescPaneBackColor = Colors.HeaderBackColor;
        public static readonly Color ServiceToolDescPaneForeColor = Colors.HeaderForeColor;
        public static readonly Color ButtonDisabledForeColor = Color.FromArgb(0x4D, 0xFF, 0xFF, 0xFF); // White, Percent30        

        /// <summary>
        /// Given a foreground color with transparency, and a background color, compute the opaque color of the foreground rendered over the background.
        /// </summary>
        /// <param name="rgbaColor">foreground color, its alpha is the opacity</param>
        /// <param name="bgColor">background color</param>
        /// <returns>the blended opaque color</returns>
        public static Color ConvertRgba2Rgb(Color rgbaColor, Color bgColor)
        {
            // Blend each channel with the background by the alpha of the foreground.
            var alpha = System.Convert.ToSingle(rgbaColor.A) / 255;

            // Each channel is a weighted mean: alpha 0 gives the background, alpha 255 the
            // foreground. Convert.ToInt32 rounds to the nearest integer, with ties going to even.
            // HeaderForeColor over HeaderBackColor has alpha = 0.8, so red is 0.2 * 21 + 0.8 * 255 =
            // 208.2, giving 208; green and blue come to 212 and 215.
            var fgRed   = LimitToRange(System.Convert.ToInt32((1 - alpha) * bgColor.R + alpha * rgbaColor.R), 0, 255);
            var fgGreen = LimitToRange(System.Convert.ToInt32((1 - alpha) * bgColor.G + alpha * rgbaColor.G), 0, 255);
            var fgBlue  = LimitToRange(System.Convert.ToInt32((1 - alpha) * bgColor.B + alpha * rgbaColor.B), 0, 255);

            // The result is always opaque; the background's own alpha is ignored.
            return Color.FromArgb(fgRed, fgGreen, fgBlue);
        }

        /// <summary>
        /// Returns the value unchanged when it lies within the inclusive bounds, else the nearer
        /// bound.
        /// </summary>
        private static int LimitToRange(int value, int minValue, int maxValue)
        {
            if (value < minValue) return minValue;
            if (value > maxValue) return maxValue;
            return value;
        }
    }
}
