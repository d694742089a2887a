/*
 * Shows a 3×3 gesture-lock grid that either sets a new pattern, drawn twice and compared, or
 * checks a drawn pattern against a token passed in. The outcome is reported through OperateResult
 * and PasswordToken for the caller to read after the modal page is popped. Touch events feed
 * CheckAndAddPassword, which appends 1-based grid positions to the shared password list. Both
 * paint handlers read that list, so every change is followed by InvalidateSurface on the affected
 * canvas. On release the list is judged according to the mode and then cleared, so each stroke is
 * evaluated on its own.
 */
using NLog;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TouchTracking;
using Xamarin.Essentials;

namespace com.weldavan.client
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GesturePasswordPage : ContentPage
    {
        private readonly ILogger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Grid positions 1 to 9, row-major with the top-left point as 1, in the order they were
        /// touched during the current stroke; cleared on every release. A position may appear more
        /// than once, just not twice in a row.
        /// </summary>
        private List<int> password;
        private SKColor pointColor = new SKColor(41, 129, 233);
        private List<SKPoint> lockList;
        private List<SKPoint> thumbnailPointList;
        /// <summary>
        /// Latest finger position in canvas pixels while moving; SKPoint.Empty means there is no
        /// trailing line to draw.
        /// </summary>
        private SKPoint lastPosition;
        // width/8 => pointRadius*2*2 = 1/4W
        private float pointRadius;
        private float thumbnailPointRadius;
        /// <summary>
        /// First drawing of the pattern in SetPassword mode, kept until the second drawing is
        /// compared against it.
        /// </summary>
        private string tempPassword = "";
        private WorkMode operateMode;
        /// <summary>
        /// 0 while waiting for the first drawing, 1 while waiting for the confirming one; a
        /// mismatch sends it back to 0.
        /// </summary>
        private int setPasswordStep;
        private int passwordMinLength = 4;
        /// <summary>
        /// Failed validation attempts on this page instance; it is never reset, so five failures in
        /// total end the page.
        /// </summary>
        private int validPasswordTryCount;
        private int validPasswordMaxCount = 5;
        public enum WorkMode
        {
            SetPassword,
            ValidPassword
        }
        public enum Result
        {
            SetPasswordSuccess, // set success
            ValidPasswordSuccess, // valid success
            SetPasswordSkip, // set Password skip
            ValidPasswordSkip, // valid password skip
            ValidPasswordFail, // valid password fail
            ValidPasswordForget, // valid password forget
            ValidPasswordChange, // change login account
        }
        /// <summary>
        /// Preset in the constructor to the skip value for the mode, so it holds that value unless
        /// a later action sets another outcome.
        /// </summary>
        public Result OperateResult { get; set; }
        /// <summary>
        /// In ValidPassword mode this is the expected token supplied by the caller; in SetPassword
        /// mode it is replaced by the hash of the confirmed pattern on success.
        /// </summary>
        public string PasswordToken { get; private set; }
        public GesturePasswordPage(WorkMode operateMode, string passwordToken, bool showForget, bool showChangeLogin)
        {
            InitializeComponent();
            this.operateMode = operateMode;
            if( this.operateMode == WorkMode.SetPassword)
            {
                OperateResult = Result.SetPasswordSkip;
                this.labelTitle.Text = "请设置手势密码";
            }
            else
            {
                OperateResult = Result.ValidPasswordSkip;
                this.labelTitle.Text = "请验证手势密码";
            }
            this.PasswordToken = passwordToken;
            this.buttonForget.IsVisible = showForget;
            this.buttonChange.IsVisible = showChangeLogin;
            this.lockList = new List<SKPoint>();
            // The radius r is a sixteenth of the screen width in pixels, and centers are 4r apart,
            // starting 4r across and 3r down. For a 1080-pixel-wide display r = 67.5, giving
            // columns at 270, 540, 810 and rows at 202.5, 472.5, 742.5. Because the spacing 4r
            // exceeds 2r, hit circles never overlap.
            pointRadius = (float)DeviceDisplay.MainDisplayInfo.Width / 16f;
            for (int i=0; i<3; i++)
            {
                for(int j=0; j<3; j++)
                {
                    double pointX = pointRadius*2*2.0 + j*2*2*pointRadius;
                    double pointY = pointRadius*2*1.5 + i*2*2*pointRadius;
                    lockList.Add(new SKPoint((float)pointX, (float)pointY));
                }
            }
            // 这里的H设置和UI layout一致
            this.thumbnailPointList = new List<SKPoint>();
            // The thumbnail radius is a fourteenth of the canvas's requested height converted to
            // pixels. Columns sit at W/2 - 4r, W/2 and W/2 + 4r so the grid is centered, and rows
            // sit at 3r, 7r, 11r. With HeightRequest 70 and density 3, r = 15, rows fall at 45,
            // 105, 165, and the bottom edge reaches 180 of 210 pixels.
            thumbnailPointRadius = (float)(this.thumbnailCanvas.HeightRequest*DeviceDisplay.MainDisplayInfo.Density/14);
            var startPointX = DeviceDisplay.MainDisplayInfo.Width/2 - thumbnailPointRadius*4;
            for(int i=0; i<3; i++)
            {
                for(int j=0; j<3; j++)
                {
                    double pointX = startPointX + j*2*2*thumbnailPointRadius;
                    float pointY = thumbnailPointRadius*3 + i*2*2*thumbnailPointRadius;
                    thumbnailPointList.Add(new SKPoint((float)pointX, pointY));
                }
            }
            password = new List<int>();            
        }
        /// <summary>
        /// Membership test only, so a point revisited later in the stroke is still drawn once as
        /// selected.
        /// </summary>
        private bool IsSelectedPoint(int pos)
        {
            return (this.password.IndexOf(pos)>=0);
        }
        /// <summary>
        /// Draws every thumbnail circle as an outline, then fills the ones whose 1-based position
        /// is in the current stroke.
        /// </summary>
        private void ThumbnailCanvas_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            SKImageInfo info = e.Info;
            SKSurface surface = e.Surface;
            SKCanvas canvas = surface.Canvas;

            canvas.Clear();
            SKPaint paint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = this.pointColor,
                StrokeWidth = 1,
            };
            for(int i=0; i<thumbnailPointList.Count; i++)
            {
                var pt = thumbnailPointList[i];
                canvas.DrawCircle(pt, thumbnailPointRadius, paint);
            }
            paint.Style = SKPaintStyle.Fill;
            paint.Color = pointColor;
            for (int i=0; i<thumbnailPointList.Count; i++)
            {
                if (IsSelectedPoint(i+1))
                {
                    var pt = thumbnailPointList[i];
                    canvas.DrawCircle(pt, thumbnailPointRadius, paint);
                }
            }
        }
        /// <summary>
        /// Draws the main grid in layers: outlines, then a half-radius filled dot on each selected
        /// point, then translucent round-capped segments linking the selections in order, and
        /// finally a segment from the last selected point to the finger.
        /// </summary>
        private void MainCanvas_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            SKImageInfo info = e.Info;
            SKSurface surface = e.Surface;
            SKCanvas canvas = surface.Canvas;

            canvas.Clear();
            SKPaint paint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = this.pointColor,
                StrokeWidth = 1,
            };
            for(int i=0; i<lockList.Count; i++)
            {
                var pt = lockList[i];
                canvas.DrawCircle(pt, pointRadius, paint);
            }
            paint.Style = SKPaintStyle.Fill;
            paint.Color = pointColor;
            for (int i=0; i<lockList.Count; i++)
            {
                if (IsSelectedPoint(i+1))
                {
                    var pt = lockList[i];
                    canvas.DrawCircle(pt, pointRadius/2, paint);
                }
            }
            // Alpha 50 makes the connecting lines translucent over the dots; the line width is
            // half a radius.
            paint.Color = new SKColor(pointColor.Red, pointColor.Green, pointColor.Blue, 50);
            paint.StrokeCap = SKStrokeCap.Round;
            paint.StrokeWidth = pointRadius/2;
            // Positions are 1-based, hence the -1 when indexing lockList; for the stroke 1,5,9
            // this draws 1→5 and 5→9.
            for (int j=0; j<(this.password.Count-1); j++)
            {
                var pt1 = lockList[password[j]-1];
                var pt2 = lockList[password[j+1]-1];
                canvas.DrawLine(pt1, pt2, paint);
            }
            // The trailing line needs at least one selected point and a recorded finger position;
            // both are reset on release.
            if ((this.password.Count>0)&&(this.lastPosition!=SKPoint.Empty))
            {
                var pt1 = lockList[password[this.password.Count-1] - 1];
                canvas.DrawLine(pt1, this.lastPosition, paint);
            }
        }
        private void MainCanvas_Touch(object sender, TouchActionEventArgs e)
        {
            if (e.Type == TouchActionType.Pressed)
            {
                // A press on a circle starts the stroke; the canvases are redrawn only if a point
                // was actually added.
                bool isAdded = CheckAndAddPassword(ConvertToSKPoint(e.Location));
                if (isAdded)
                {
                    mainCanvas.InvalidateSurface();
                    thumbnailCanvas.InvalidateSurface();
                }
            }
            else if(e.Type == TouchActionType.Moved)
            {
                bool isAdded = CheckAndAddPassword(ConvertToSKPoint(e.Location));
                if (isAdded)
                {
                    this.thumbnailCanvas.InvalidateSurface();
                }
                // Once the stroke has begun, the main canvas is redrawn on every move, even
                // without a new point, so the trailing line follows the finger.
                if (this.password.Count>0)
                    this.mainCanvas.InvalidateSurface();
                this.lastPosition = ConvertToSKPoint(e.Location);                
            }
            else if(e.Type == TouchActionType.Released)
            {
                // check the lock mode
                if(this.operateMode == WorkMode.SetPassword)
                {
                    // In SetPassword mode a release with no selected point does nothing apart from
                    // the reset below.
                    if(this.password.Count>0)
                    {
                        if (CheckPasswordValid())
                        {
                            if (this.setPasswordStep == 0)
                            {
                                tempPassword = GetPassword();
                                setPasswordStep ++;
                                ShowTipMessage("请再次设置解锁图案");
                            }
                            else if(this.setPasswordStep == 1)
                            {
                                // check two time lock same or not
                                string newPassword = GetPassword();
                                if(newPassword.Equals(tempPassword))
                                {
                                    // The confirmed pattern is stored as the result of
                                    // Utils.GetMD5Hash, the same form that ValidPassword mode
                                    // compares against.
                                    PasswordToken = Utils.GetMD5Hash(newPassword);
                                    this.OperateResult = Result.SetPasswordSuccess;
                                    CloseUI();
                                }
                                else
                                {
                                    // start setting again
                                    ShowErrorMessage("两次设置不一样，请重新设置");
                                    this.setPasswordStep = 0;
                                }
                            }
                        }
                        else
                        {
                            // A too-short drawing leaves setPasswordStep unchanged, so the user
                            // retries the same step.
                            ShowErrorMessage("手势密码最少设置"+passwordMinLength+"位");
                        }
                    }
                }
                else if(this.operateMode == WorkMode.ValidPassword && this.password.Count>0)
                {
                    // Patterns shorter than the minimum are not hashed and count as a failed
                    // attempt.
                    bool isValid = false;
                    if (CheckPasswordValid())
                    {
                        // validate the password. 
                        string inputPassword = GetPassword();
                        string inputToken = Utils.GetMD5Hash(inputPassword);
                        if (inputToken.Equals(PasswordToken))
                        {
                            isValid = true;
                        }
                    }
                    if (isValid)
                    {
                        this.OperateResult = Result.ValidPasswordSuccess;
                        CloseUI();
                    }
                    else
                    {
                        this.validPasswordTryCount ++;
                        // With a maximum of 5, failures 1 to 4 report 4 down to 1 remaining tries;
                        // the fifth failure sets ValidPasswordFail and closes the page.
                        if (this.validPasswordTryCount < this.validPasswordMaxCount)
                        {
                            ShowErrorMessage("手势密码错误，还可以试"+(this.validPasswordMaxCount - this.validPasswordTryCount)+"次") ;
                        }
                        else
                        {
                            this.OperateResult = Result.ValidPasswordFail;
                            DisplayAlert("提示", "密码错误次数过多", "确定");
                            CloseUI();
                        }
                    }
                }
                // Every release ends the stroke: clearing the list and the finger position and
                // redrawing both canvases leaves an empty grid for the next attempt.
                this.password.Clear();
                this.lastPosition = SKPoint.Empty;
                mainCanvas.InvalidateSurface();
                thumbnailCanvas.InvalidateSurface();
            }
        }
        /// <summary>
        /// The page is expected to be shown modally; the pop is not awaited.
        /// </summary>
        private void CloseUI()
        {
            Navigation.PopModalAsync();
        }
        private bool CheckPasswordValid()
        {
            return (this.password.Count >= passwordMinLength);
        }
        private void ShowErrorMessage(string message)
        {
            this.labelTip.TextColor = Color.Red;
            this.labelTip.Text = message;
        }
        private void ShowTipMessage(string message)
        {
            this.labelTip.TextColor = Color.White;
            this.labelTip.Text = message;
        }
        /// <summary>
        /// Concatenates the position digits, so the stroke 1,5,9,6 becomes "1596". Since positions
        /// are single digits from 1 to 9, each string maps back to exactly one sequence.
        /// </summary>
        private string GetPassword()
        {
            string password = "";
            for(int i=0; i<this.password.Count; i++)
            {
                password += this.password[i].ToString();
            }
            return password;
        }
        private float GetDistance(SKPoint p1, SKPoint p2)
        {
            float dx = Math.Abs(p1.X - p2.X);
            float dy = Math.Abs(p1.Y - p2.Y);
            return (float)Math.Sqrt(dx * dx + dy * dy);
        }
        /// <summary>
        /// Finds the first grid point whose center lies within pointRadius of pt, boundary
        /// included, and appends it unless it equals the last appended position. That check stops
        /// repeated Moved events inside one circle from adding duplicates. Returns whether the list
        /// grew; a touch between circles adds nothing.
        /// </summary>
        private bool CheckAndAddPassword(SKPoint pt)
        {
            bool isAdd = false;
            for(int i=0; i<this.lockList.Count; i++)
            {
                if (GetDistance(pt, lockList[i]) <= this.pointRadius) 
                {
                    int position = i+1;
                    if(password.Count == 0 || (password.Count>0 && password[password.Count-1]!=position))
                    {
                        password.Add(position);
                        isAdd = true;
                    }
                    break;
                }
            }
            return isAdd;
        }
        /// <summary>
        /// Scales touch coordinates from the view's units to canvas pixels: with a view 360 wide
        /// and a canvas 1080 wide, x = 100 becomes 300.
        /// </summary>
        private SKPoint ConvertToSKPoint(TouchTrackingPoint pt)
        {
            var x = mainCanvas.CanvasSize.Width*pt.X/mainCanvas.Width;
            var y = mainCanvas.CanvasSize.Height*pt.Y/mainCanvas.Height;
            return new SKPoint((float)x, (float)y);
        }
        /// <summary>
        /// Records the skip result that matches the current mode and closes immediately.
        /// </summary>
        private void ButtonSkip_Clicked(object sender, EventArgs e)
        {
            if (this.operateMode == WorkMode.SetPassword)
            {
                this.OperateResult = Result.SetPasswordSkip;
            }
            else
            {
                this.OperateResult = Result.ValidPasswordSkip;
            }
            CloseUI();
        }
        /// <summary>
        /// The result is set and the page closed only if the user confirms; cancelling leaves the
        /// page as it was.
        /// </summary>
        private async void ButtonForget_Clicked(object sender, EventArgs e)
        {
            var ret = await DisplayAlert("提示", "忘记手势密码", "确定", "取消");
            if(ret)
            {
                this.OperateResult = Result.ValidPasswordForget;
                CloseUI();
            }
        }
        /// <summary>
        /// Same confirm-then-close pattern as the forget button, reporting ValidPasswordChange.
        /// </summary>
        private async void ButtonChange_Clicked(object sender, EventArgs e)
        {
            var ret = await DisplayAlert("提示", "使用其他账号信息登录", "确定", "取消");
            if (ret)
            {
                this.OperateResult = Result.ValidPasswordChange;
                CloseUI();
            }
        }
    }
}
