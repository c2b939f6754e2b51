/*
 * A flat WinForms button that takes its colors from one of two sets, normal or primary, chosen by
 * PrimaryButtonStyle, and redraws itself when disabled. SetButtonColors copies the chosen set into
 * ForeColor, BackColor and FlatAppearance. It runs only from the constructor and from the
 * PrimaryButtonStyle setter, so changing a Normal* or Primary* color later has no visible effect
 * until PrimaryButtonStyle is assigned again. On every paint while enabled, OnPaint sets the
 * border from focus state. While disabled, OnPaint draws a disabled background, an optional border
 * and the text over what the base class painted.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Mimera.Common.Installation.Forms.Layout.Buttons
{
    public class ColorButton : Button
    {
        /// <summary>
        /// Backing field for DisplayFocusCues, returned by the ShowFocusCues override.
        /// </summary>
        private bool mDisplayFocusCues;
        /// <summary>
        /// Backing field for PrimaryButtonStyle; picks the Primary* or Normal* color set everywhere
        /// the colors are applied.
        /// </summary>
        private bool mIsPrimarybutton;

        /// <summary>
        /// Button text color when PrimaryButtonStyle=false.
        /// </summary>
        [Category("Appearance")]
        [Description("Determines the text color for the button.")]
        public Color NormalForeColor { get; set; } = Colors.ButtonForeColor;

        /// <summary>
        /// Button back color when PrimaryButtonStyle=false.
        /// </summary>
        [Category("Appearance")]
        [Description("Determines the background color for the button.")]
        public Color NormalBackColor { get; set; } = Colors.ButtonBackColor;

        /// <summary>
        /// Button back color when mouse hovers over the button and PrimaryButtonStyle=false.
        /// </summary>
        [Category("Appearance")]
        [Description("Determines the background color when mouse is over the button.")]
        public Color NormalHoverColor { get; set; } = Colors.ButtonHoverBackColor;

        /// <summary>
        /// Button back color when mouse presses button and PrimaryButtonStyle=false.
        /// </summary>
        [Category("Appearance")]
        [Description("Determines the background color when button is pressed.")]
        public Color NormalPressedColor { get; set; } = Colors.ButtonPressedBackColor;

        /// <summary>
        /// Button border color when button gets focused and PrimaryButtonStyle=false.
        /// </summary>
        [Category("Appearance")]
        [Description("Determines the border color for the button when it gets focused.")]
        public Color NormalFocusBorderColor { get; set; } = Colors.ButtonFocusedBorderColor;

        /// <summary>
        /// Button text color when PrimaryButtonStyle=true.
        /// </summary>
        [Category("Appearance")]
        [Description("Determines the text color for button when PrimaryButtonStyle is set to true.")]
        public Color PrimaryForeColor { get; set; } = Colors.PrimaryButtonForeColor;

        /// <summary>
        /// Button back color when PrimaryButtonStyle=true.
        /// </summary>
        [Category("Appearance")]
        [Description("Determines the background color for the button when PrimaryButtonStyle is set to true.")]
        public Color PrimaryBackColor { get; set; } = Colors.PrimaryButtonBackColor;

        /// <summary>
        /// Button back color when mouse hovers over the button and PrimaryButtonStyle=true.
        /// </summary>
        [Category("Appearance")]
        [Description("Determines the background color when mouse is over a button with PrimaryButtonStyle set to true.")]
        public Color PrimaryHoverColor { get; set; } = Colors.PrimaryButtonHoverBackColor;

        /// <summary>
        /// Button back color when mouse presses button and PrimaryButtonStyle=true.
        /// </summary>
        [Category("Appearance")]
        [Description("Determines the background color when button with PrimaryButtonStyle set to true is pressed.")]
        public Color PrimaryPressedColor { get; set; } = Colors.PrimaryButtonPressedBackColor;

        /// <summary>
        /// Button border color when button gets focused and PrimaryButtonStyle=true.
        /// </summary>
        [Category("Appearance")]
        [Description("Determines the border color for a button when it gets focused and PrimaryButtonStyle is set to true.")]
        public Color PrimaryFocusBorderColor { get; set; } = Colors.PrimaryButtonFocusedBorderColor;

        /// <summary>
        /// Button text color when button is disabled.
        /// </summary>
        [Category("Appearance")]
        [Description("Determines the text color when button is disabled.")]
        public Color DisabledForeColor { get; set; } = Colors.ButtonDisabledForeColor;

        /// <summary>
        /// Button background color when button is disabled.
        /// </summary>
        [Category("Appearance")]
        [Description("Determines the background color when button is disabled.")]
        public Color DisabledBackColor { get; set; } = Colors.ButtonDisabledBackColor;

        /// <summary>
        /// Button border color when button is disabled.
        /// </summary>
        [Category("Appearance")]
        [Description("Determines the border color when button is disabled.")]
        public Color DisabledBorderColor { get; set; } = Color.Empty;

        /// <summary>
        /// Assigning PrimaryButtonStyle already calls SetButtonColors, and the constructor then
        /// calls it again once FlatStyle is set. The FlatAppearance border, hover and pressed
        /// colors are only used by the Flat style.
        /// </summary>
        public ColorButton()
        {
            DisplayFocusCues = false;
            PrimaryButtonStyle = false;
            this.FlatStyle = FlatStyle.Flat;
            SetButtonColors();
        }

        /// <summary>
        /// WinForms checks ShowFocusCues before drawing the dotted focus rectangle. Returning the
        /// field means the default of false hides that rectangle even under keyboard navigation,
        /// leaving the colored border as the only focus sign.
        /// </summary>
        protected override bool ShowFocusCues => mDisplayFocusCues;

        /// <summary>
        /// Every value here comes from a ternary on PrimaryButtonStyle. For example, a primary
        /// button gets PrimaryForeColor, PrimaryBackColor, PrimaryHoverColor and
        /// PrimaryPressedColor.
        /// </summary>
        private void SetButtonColors()
        {
            this.ForeColor = PrimaryButtonStyle ? PrimaryForeColor : NormalForeColor;
            this.BackColor = PrimaryButtonStyle ? PrimaryBackColor : NormalBackColor;

            Color borderColor = PrimaryButtonStyle ? PrimaryFocusBorderColor : NormalFocusBorderColor;
            if (!this.Focused)
            {
                // no focus, no border
                borderColor = this.BackColor;
            }
            this.FlatAppearance.BorderColor = borderColor;

            this.FlatAppearance.BorderColor = PrimaryButtonStyle ? PrimaryFocusBorderColor : NormalFocusBorderColor;
            // The border is 1 pixel wide only while the button has focus, and 0 otherwise.
            this.FlatAppearance.BorderSize = this.Focused ? 1 : 0;
            // The hover and pressed colors are handed to FlatAppearance, so the base Flat renderer
            // switches between them without extra painting code here.
            this.FlatAppearance.MouseOverBackColor = PrimaryButtonStyle ? PrimaryHoverColor : NormalHoverColor;
            this.FlatAppearance.MouseDownBackColor = PrimaryButtonStyle ? PrimaryPressedColor : NormalPressedColor;
        }

        /// <summary>
        /// Focus can change without PrimaryButtonStyle changing, so the border is recomputed on
        /// each paint rather than relying on SetButtonColors.
        /// </summary>
        protected override void OnPaint(PaintEventArgs pevent)
        {
            // adjust border size
            if (this.Enabled)
            {
                // When unfocused, the border takes the back color, so the zero-width border cannot
                // show as a contrasting edge. For a focused primary button the result is
                // PrimaryFocusBorderColor at width 1.
                Color borderColor = PrimaryButtonStyle ? PrimaryBackColor : NormalBackColor;
                if (this.Focused)
                {
                    borderColor = PrimaryButtonStyle ? PrimaryFocusBorderColor : NormalFocusBorderColor;
                }
                this.FlatAppearance.BorderColor = borderColor;
                this.FlatAppearance.BorderSize = this.Focused ? 1 : 0;
            }

            // The base class paints first, so the disabled drawing below covers the standard
            // disabled look rather than being covered by it.
            base.OnPaint(pevent);

            // paint the disabled look
            if (pevent == null)
            {
                return;
            }

            // This block draws only for disabled buttons; enabled buttons keep what the base class
            // drew.
            if (!this.Enabled)
            {
                // If a disabled color is Color.Empty, the default from Colors is used instead, so
                // an unset designer value still gives a visible color.
                Color foreColor = DisabledForeColor != Color.Empty ? DisabledForeColor : Colors.ButtonDisabledForeColor;
                Color backColor = DisabledBackColor != Color.Empty ? DisabledBackColor : Colors.ButtonDisabledBackColor;

                using (Brush brush = new SolidBrush(Color.White))
                {
                    using (Brush bgBrush = new SolidBrush(backColor))
                    {
                        pevent.Graphics.FillRectangle(brush, pevent.ClipRectangle);
                        pevent.Graphics.FillRectangle(bgBrush, pevent.ClipRectangle);
                    }
                }
                // DisabledBorderColor defaults to Color.Empty, so by default a disabled button has
                // no border.
                if (DisabledBorderColor != Color.Empty)
                {
                    using (Pen borderPen = new Pen(DisabledBorderColor, 1))
                    {
                        // A rectangle drawn with a 1-pixel pen reaches one pixel past its width
                        // and height, so subtracting 1 keeps the right and bottom edges inside the
                        // control. For a 75×23 button the rectangle covers columns 0–74 and rows
                        // 0–22.
                        pevent.Graphics.DrawRectangle(borderPen, 0, 0, this.Width - 1, this.Height - 1);
                    }
                }
                // Text is centered in the client area. EndEllipsis cuts text that is too long with
                // an ellipsis, and HidePrefix keeps an ampersand mnemonic from showing an
                // underline.
                TextRenderer.DrawText(
                    pevent.Graphics,
                    this.Text,
                    this.Font,
                    this.ClientRectangle,
                    foreColor,
                    TextFormatFlags.EndEllipsis
                        | TextFormatFlags.HidePrefix
                        | TextFormatFlags.HorizontalCenter
                        | TextFormatFlags.VerticalCenter);
            }
        }

        /// <summary>
        /// Indicates if the button should display focus rectangles.
        /// </summary>
        [Category("Appearance")]
        [Description("Indicates if the button should display focus rectangles.")]
        public bool DisplayFocusCues
        {
            get
            {
                return mDisplayFocusCues;
            }
            set
            {
                mDisplayFocusCues = value;
            }
        }

        /// <summary>
        /// Indicates if the button shall be styled as a primary button.
        /// </summary>
        [Category("Appearance")]
        [Description("Indicates if the button shall be styled as a primary button.")]
        public bool PrimaryButtonStyle
        {
            get
            {
                return mIsPrimarybutton;
            }
            set
            {
                mIsPrimarybutton = value;
                // Applies the new color set at once, so switching style at runtime changes the
                // colors without waiting for another property change.
                SetButtonColors();
            }
        }
    }
}
