/*
 * Exercises the sounder pane end to end through a PaneHarness: each test sends pings, presses menu
 * keys, moves sliders and popups, or publishes mediator events, then checks the controls, the menu
 * button texts, the saved settings and the range and frequency the unit was given. The harness,
 * its data folder and the SOUNDER_BOTTOM_CM variable are set up per test and torn down in Dispose,
 * because environment variables are shared by the whole process. Echogram content is checked by
 * drawing a scope to a bitmap, reading one pixel and matching it against the palette's trace
 * colours with TraceLevel. Ranges are in centimetres throughout: 1600 is the 16 m range.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Torrimex.Navsuite.Applications.Sounder;
using Torrimex.Navsuite.SounderCommon;
using Xunit;

namespace Sounder.Tests.Jobs
{
    /// <summary>
    /// One test per job of the pane, driven through the program as the start program joins it.
    /// </summary>
    public class JobTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own harness and pane.
        /// </summary>
        private readonly PaneHarness p;

        /// <summary>
        /// Order matters: the environment and a fresh data folder must exist before the harness
        /// creates the pane, or the pane would start from settings an earlier test saved.
        /// </summary>
        public JobTests()
        {
            TestEnvironment.Ensure();
            TestEnvironment.NewDataFolder();
            // A 1200 cm bottom is the 12 m depth the first test expects to read back as "12.0".
            Environment.SetEnvironmentVariable("SOUNDER_BOTTOM_CM", "1200");
            p = new PaneHarness();
        }

        public void Dispose()
        {
            p.Dispose();
            // Both variables must be cleared, because a value left set would change the bottom
            // depth or silence the unit in whichever test runs next in the process.
            Environment.SetEnvironmentVariable("SOUNDER_BOTTOM_CM", null);
            Environment.SetEnvironmentVariable("SOUNDER_SILENT", null);
        }

        [Fact]
        public void OpenPaneShowsEchogramAScopeDepthRulerAndInfoBar()
        {
            p.Ping(12);
            p.Wait(1100);
            p.Ping(4);

            // 1600 cm shows as 16 in metres, the default unit; the 12 m bottom is 75 % of it,
            // inside the band auto range keeps.
            Assert.Equal(1600, p.Pane.usrRange.Range);
            Assert.Equal(16, p.Pane.usrRange.RangeCurrentUnits);
            Assert.Equal("12.0", p.Pane.usrScopeSonar.DepthValue);
            Assert.Equal("200kHz", p.Pane.usrBarInfo.Frequency);
            Assert.Equal("Standard", p.Pane.usrBarInfo.DisplayMode);
            Assert.Equal("DBT m", p.Pane.usrBarInfo.Units);

            // The newest column of the echogram has the strong bottom echo at 12 m of the 16 m
            // range, and only weak noise a metre above it.
            Assert.True(EchogramLevel(p, p.Pane.usrScopeSonar, 12 / 16.0) > 10);
            // Below 5 means none of the strong trace colours appear one metre shallower than the
            // bottom; a pixel with no trace colour scores 0.
            Assert.True(EchogramLevel(p, p.Pane.usrScopeSonar, 11 / 16.0) < 5);
        }

        /// <summary>The trace colour of an echogram's newest column just below this share of its height.</summary>
        private static int EchogramLevel(PaneHarness prPane, BottomScopeSonar prSonar, double prShare)
        {
            // Each call draws a new bitmap, so several reads in one test always see the current
            // state; the using block disposes it.
            using (Bitmap _shot = Shot(prSonar))
            {
                // Reads the column next to the right edge, two pixels below the share's row; for a
                // 320 px high scope and share 0.75 that is row 242.
                return TraceLevel(prPane, _shot.GetPixel(_shot.Width - 2, (int)(_shot.Height * prShare) + 2));
            }
        }

        /// <summary>
        /// DrawToBitmap renders the control as it is now; the caller owns and disposes the returned
        /// bitmap.
        /// </summary>
        private static Bitmap Shot(BottomScopeSonar prSonar)
        {
            Bitmap _shot = new Bitmap(prSonar.Width, prSonar.Height);
            prSonar.DrawToBitmap(_shot, new Rectangle(Point.Empty, _shot.Size));
            return _shot;
        }

        [Fact]
        public void SilentUnitShowsNoSounderDataUntilPingsReturn()
        {
            // After 3 s of pings while silent, both scopes must have switched to their no-data
            // view.
            Environment.SetEnvironmentVariable("SOUNDER_SILENT", "on");
            p.Ping(3);
            p.Wait(3000);
            Assert.True(p.Pane.usrScopeSonar.IsModeNoData);
            Assert.True(p.Pane.usrScopeA.IsModeNoData);
            Assert.Equal("No Sounder Data", p.Pane.usrScopeSonar.MessageNoData);

            // The controller looks at the subscription every 2 s.
            Environment.SetEnvironmentVariable("SOUNDER_SILENT", null);
            p.Ping(1);
            p.Wait(3000);
            // The 3 s wait outlasts the 2 s subscription check, so the data view is back by now.
            Assert.False(p.Pane.usrScopeSonar.IsModeNoData);

            // A unit that falls silent after pinging reports it, which shows at once.
            Environment.SetEnvironmentVariable("SOUNDER_SILENT", "on");
            p.Ping(1);
            // No wait here: the assertion proves this path reports at once instead of waiting for
            // the periodic check.
            Assert.True(p.Pane.usrScopeSonar.IsModeNoData);
        }

        [Fact]
        public void AutoRangeFollowsTheBottomAndSweepsWhenItIsLost()
        {
            p.Ping(9);
            // 12 m in a 16 m range is 75 %, inside the 55 to 85 % band, so the range stays put.
            Assert.Equal(1600, p.Pane.usrRange.Range);

            // The bottom lies past the range: the ranges are swept until it shows, then it is
            // kept between 55 and 85 % of the range.
            Environment.SetEnvironmentVariable("SOUNDER_BOTTOM_CM", "5000");
            p.Ping(9);
            // A 50 m bottom is still beyond 40 m, so the sweep has not yet found it.
            Assert.Equal(4000, p.Pane.usrRange.Range);
            p.Ping(40);
            // At 8000 cm the 50 m bottom sits at 62.5 % of the range, inside the band, so the
            // range stays there.
            Assert.Equal(8000, p.Pane.usrRange.Range);
        }

        [Fact]
        public void KeypadPlusAndMinusStepTheRangeInManualMode()
        {
            // A keypad zoom key leaves automatic mode, which the btnAuto key then shows as Manual.
            p.Pane.ZoomEvent(Keys.Add);
            Assert.Equal("Manual", p.Button("btnAuto").AdditionalButtonText);
            p.Ping(2);
            Assert.Equal(2000, p.Pane.usrRange.Range);

            // The first column at the new range redraws the history, which holds that ping, and
            // then draws the ping itself: it shows once, not twice.
            p.Ping(1);
            // Only the one ping since the range change has made a column.
            Assert.Equal(1, p.EchogramColumns);
            using (Bitmap _shot = Shot(p.Pane.usrScopeSonar))
            {
                // If the newest ping were drawn twice, the last two columns would match row for
                // row; at least one row must differ.
                Assert.Contains(Enumerable.Range(0, _shot.Height), y => _shot.GetPixel(_shot.Width - 1, y) != _shot.GetPixel(_shot.Width - 2, y));
            }

            p.Pane.ZoomEvent(Keys.Subtract);
            p.Ping(12);
            // The pane lands on 3200 cm after twelve pings.
            Assert.Equal(3200, p.Pane.usrRange.Range);
        }

        [Fact]
        public void RangeShiftStepsZeroesConfirmsAndCancels()
        {
            // A null first argument, as in later presses, stays on the menu already open.
            p.Press("btnRangeZoomSplit", "btnRangeShift");
            p.PopupKey("DOWN");
            Assert.Equal("3", p.Button("btnRangeShift").AdditionalButtonText);
            Assert.Equal(300, p.Pane.usrRange.RangeShift);
            // The unit is given 6400 cm plus the 300 cm shift.
            Assert.Equal(6400 + 300, p.Unit.RangeCm);
            p.PopupKey("OK");
            p.Ping(4);
            // With a 3 m shift the 12 m bottom is drawn 9 m down a 32 m range: 900 / 3200 is about
            // 28 % of the height.
            Assert.True(EchogramLevel(p, p.Pane.usrScopeSonar, (1200 - 300) / 3200.0) > 10);

            p.Press(null, "btnRangeShift");
            p.PopupKey("DOWN");
            // Stepping down in the popup applies the shift at once, 400 cm, before it is
            // confirmed.
            Assert.Equal(400, p.Pane.usrRange.RangeShift);
            p.PopupKey("Cancel");
            // Cancel restores both the shift and the button text to the last confirmed 3 m.
            Assert.Equal(300, p.Pane.usrRange.RangeShift);
            Assert.Equal("3", p.Button("btnRangeShift").AdditionalButtonText);

            p.Press(null, "btnRangeShift");
            p.PopupKey("ZERO");
            p.PopupKey("OK");
            Assert.Equal(0, p.Pane.usrRange.RangeShift);
            Assert.Equal(6400, p.Unit.RangeCm);
            // Confirming a range shift, here zero, leaves auto range Off.
            Assert.Equal("Off", p.Button("btnAutoRange").AdditionalButtonText);
        }

        [Fact]
        public void FrequencyChoiceReachesTheUnitAndTheInfoBar()
        {
            p.Press(null, "btnFrequency");
            // The frequency key cycles 50 kHz, Auto, 200 kHz, so three presses return to the
            // start.
            Assert.Equal(SounderPingFrequencys._50_Khz, p.Unit.Frequency);
            p.Ping(3);
            Assert.Equal("50kHz", p.Pane.usrBarInfo.Frequency);

            p.Press(null, "btnFrequency");
            Assert.Equal(SounderPingFrequencys.Auto, p.Unit.Frequency);
            p.Ping(4);
            // Auto frequency is shown as "Mixed" on the info bar once pings arrive.
            Assert.Equal("Mixed", p.Pane.usrBarInfo.Frequency);

            p.Press(null, "btnFrequency");
            Assert.Equal(SounderPingFrequencys._200_Khz, p.Unit.Frequency);
        }

        [Fact]
        public void ModeCruisingFishingAndManualDriveTheAutomaticGainAndThreshold()
        {
            p.Ping(4);
            Assert.True(p.Pane.usrScopeSonar.IsAutoCruising);
            // Automatic cruising has moved the 200 kHz gain away from 14, and the button and
            // echogram must agree on the value.
            Assert.NotEqual("14", p.Button("btn200KHzGain").AdditionalButtonText);
            Assert.Equal(p.Button("btn200KHzGain").AdditionalButtonText, p.Pane.usrScopeSonar.Gain.ToString());

            p.Press(null, "btnAuto");
            Assert.True(p.Pane.usrScopeSonar.IsAutoFishing);
            p.Ping(4);
            // Fishing mode sets a threshold above zero after pings, shown the same on the button
            // and the echogram.
            Assert.True(int.Parse(p.Button("btn200KHzThreshold").AdditionalButtonText) > 0);
            Assert.Equal(p.Button("btn200KHzThreshold").AdditionalButtonText, p.Pane.usrScopeSonar.Threshold.ToString());

            p.Press(null, "btnAuto");
            Assert.False(p.Pane.usrScopeSonar.IsAutoCruising || p.Pane.usrScopeSonar.IsAutoFishing);
            Assert.Equal("Off", p.Button("btnAutoRange").AdditionalButtonText);
            // In manual mode the 200 kHz gain is also written to the saved setting sldGain200.
            Assert.Equal(p.Button("btn200KHzGain").AdditionalButtonText, p.App.GetStringProperty("sldGain200"));
        }

        [Fact]
        public void GainAndThresholdSlidersMoveConfirmAndCancelPerFrequencyAndMixed()
        {
            p.Press("btnGainAndFilters", "btn200KHzGain");
            // Opening a gain slider leaves automatic mode.
            Assert.Equal("Manual", p.Button("btnAuto").AdditionalButtonText);
            p.Slide(30);
            Assert.Equal(30, p.Pane.usrScopeSonar.Gain);
            p.PopupKey("OK");

            p.Press(null, "btn200KHzGain");
            p.Slide(5);
            // The slider value shows on the A-scope while the popup is open; Cancel then restores
            // the confirmed 30.
            Assert.Equal(5, p.Pane.usrScopeA.Gain);
            p.PopupKey("Cancel");
            Assert.Equal(30, p.Pane.usrScopeSonar.Gain);
            Assert.Equal("30", p.Button("btn200KHzGain").AdditionalButtonText);

            p.Press(null, "btn200KHzThreshold");
            p.Slide(8);
            p.PopupKey("OK");
            Assert.Equal(8, p.Pane.usrScopeSonar.Threshold);

            // Mixed frequency has its own gain panel and values.
            p.Press(null, "btnBackFromGain");
            // Two presses from 200 kHz reach Auto, the mixed frequency whose gain panel comes
            // next.
            p.Press(null, "btnFrequency");
            p.Press(null, "btnFrequency");
            p.Press(null, "btnGainAndFilters");
            p.Press(null, "btnMixedGain");
            p.Slide(21);
            Assert.Equal(21, p.Pane.usrScopeSonar.Gain);
            p.PopupKey("Cancel");
            // Cancel returns mixed gain to its own value, 14, not to the 30 set for 200 kHz.
            Assert.Equal(14, p.Pane.usrScopeSonar.Gain);
        }

        [Fact]
        public void NoiseFilterAndPulsePowerReachTheUnitPulseLengthIsKeptAndUnitChangesShow()
        {
            // The next noise filter in a cycle of three: if the service holds 2, it is (2 + 1) % 3
            // = 0.
            SounderNoiseFilter _filter = (SounderNoiseFilter)(((int)p.App.SounderService.NoiseFilter + 1) % 3);
            p.Press("btnGainAndFilters", "btnNoiseFilter");
            Assert.Equal((int)_filter, (int)p.Unit.NoiseFilter);

            // Pulse power cycles through four values the same way, wrapping from 3 to 0.
            SounderPulsePower _power = (SounderPulsePower)(((int)p.App.SounderService.PulsePower + 1) % 4);
            p.Press("btnSettings", "btnPulsePower");
            Assert.Equal((int)_power, (int)p.Unit.PulsePower);

            p.Press(null, "btnAdvanced");
            SounderPulseLengths _length = (SounderPulseLengths)(((int)p.App.SounderService.PulseLength + 1) % 4);
            p.Press(null, "btnPulseLength");
            p.Press("btnSettings", "btnAdvanced");
            // The pulse length is checked on the button after leaving and reopening the menu, so
            // the choice was kept.
            Assert.Equal(_length.ToString(), p.Button("btnPulseLength").AdditionalButtonText);

            // A noise filter set on the unit itself shows on the menu.
            SounderNoiseFilter _onUnit = (SounderNoiseFilter)(((int)_filter + 1) % 3);
            // The change comes from the unit, not the menu; the button index and the service must
            // both follow it.
            p.Unit.SetNoiseFilter((byte)_onUnit);
            Assert.Equal((int)_onUnit, p.Button("btnNoiseFilter").CurrentSelectedChildIndex);
            Assert.Equal(_onUnit, p.App.SounderService.NoiseFilter);
        }

        [Fact]
        public void DisplayModesZoomBottomLockAndSplit()
        {
            p.Ping(9);
            p.Press("btnRangeZoomSplit", "btnSonarSplits");
            // The first splits press shows the zoom area and turns the left scope into the zoom
            // view.
            Assert.True(p.Pane.usrScopeSonar.ShowZoomArea);
            Assert.True(p.Pane.usrScopeSonarLeft.IsZoomView);
            // The 10 m zoom window is pulled up to fit the 16 m range.
            Assert.Equal("6", p.Button("btnZoomRangeShift").AdditionalButtonText);
            p.Press(null, "btnZoomRange");
            p.PopupKey("UP");
            p.PopupKey("OK");
            Assert.Equal("7", p.Button("btnZoomRange").AdditionalButtonText);
            // The 7 m zoom window is held as 700 cm.
            Assert.Equal(700, p.Pane.usrScopeSonarLeft.RangeZoom);
            p.Press(null, "btnZoomRangeShift");
            p.PopupKey("UP");
            p.PopupKey("OK");
            // Stepping the zoom shift up moves the window shallower than the 6 m it was pulled to.
            Assert.True(p.Pane.usrScopeSonarLeft.OffsetZoom < 600);
            p.Ping(2);
            Assert.Equal("Zoom", p.Pane.usrBarInfo.DisplayMode);

            p.Press(null, "btnSonarSplits");
            p.Ping(2);
            // The second splits press is bottom lock, which also removes the zoom area.
            Assert.Equal("Bottom", p.Pane.usrBarInfo.DisplayMode);
            Assert.False(p.Pane.usrScopeSonar.ShowZoomArea);

            p.Press(null, "btnSonarSplits");
            Assert.Equal(SounderPingFrequencys.Auto, p.Unit.Frequency);
            p.Ping(2);
            // The third press splits the two frequencies, so the unit goes to Auto and the info
            // bar shows both.
            Assert.Equal("50/200", p.Pane.usrBarInfo.Frequency);

            p.Press(null, "btnSonarSplits");
            Assert.Equal(SounderPingFrequencys._200_Khz, p.Unit.Frequency);
            // The fourth press returns to one 200 kHz echogram, filling the whole scope panel.
            Assert.Equal(p.Pane.pnlScopes.Width, p.Pane.pnlScopesRight.Width);
        }

        [Fact]
        public void SplitRatioAndAScopeModesAndWidth()
        {
            p.Press("btnRangeZoomSplit", "btnSonarSplits");
            int _total = p.Pane.pnlScopes.Width;
            p.Press(null, "btnSplitRatio");
            p.PopupKey("UP");
            Assert.Equal("60", p.Button("btnSplitRatio").AdditionalButtonText);
            // At a 60 split the right pane keeps total minus the floor of 40 %: for 801 px that is
            // 801 - 320 = 481.
            Assert.Equal(_total - (int)(_total * 0.4), p.Pane.pnlScopesRight.Width);
            p.PopupKey("Cancel");
            // Cancel returns to the 50 split: 801 - 400 = 401 px for the same total.
            Assert.Equal(_total - (int)(_total * 0.5), p.Pane.pnlScopesRight.Width);

            p.Press("btnDisplay", "btnAScope");
            // The A-scope starts on, so the first press hides it to zero width.
            Assert.Equal(0, p.Pane.pnlScopeA.Width);
            Assert.False(p.Pane.IsAScopeOn);
            p.Press(null, "btnAScope");
            Assert.True(p.Pane.pnlScopeA.Width > 0);
            Assert.False(p.Pane.usrScopeA.IsAdvancedDisplay);

            p.Press(null, "btnAScopeWidth");
            p.PopupKey("UP");
            p.PopupKey("OK");
            Assert.Equal("40", p.Button("btnAScopeWidth").AdditionalButtonText);
            int _right = p.Pane.pnlScopesRight.Width;
            // At width 40 the A-scope takes the right pane minus the floor of 60 %: for 500 px,
            // 500 - 300 = 200.
            Assert.Equal(_right - (int)(_right * 0.6), p.Pane.pnlScopeA.Width);
        }

        [Fact]
        public void DepthValueDepthLineAndCursorDepth()
        {
            p.Press("btnDisplay", "btnDepthValue");
            Assert.False(p.Pane.usrScopeSonar.ShowDepthValue);
            p.Press(null, "btnDepthValue");
            Assert.True(p.Pane.usrScopeSonar.ShowDepthValue);
            Assert.False(p.Pane.usrScopeSonar.DepthValueIsLarge);

            p.Press(null, "btnDepthLine");
            Assert.True(p.Pane.usrScopeSonar.ShowDepthLine);
            int _middle = p.Pane.usrScopeSonar.Height / 2;
            // The depth line starts halfway down the echogram.
            Assert.Equal(_middle, p.Pane.usrScopeSonar.DepthLineY);

            // A step moves the line a twentieth of the panel, and Cancel puts it back.
            p.Press(null, "btnMoveDepthLine");
            p.PopupKey("DOWN");
            // The step is the integer twentieth of the right panel: for 400 px, 20 px.
            Assert.Equal(_middle + p.Pane.pnlScopesRight.Height / 20, p.Pane.usrScopeSonar.DepthLineY);
            p.PopupKey("Cancel");
            Assert.Equal(_middle, p.Pane.usrScopeSonar.DepthLineY);

            // Dragged with the mouse: moved while dragging, kept on release.
            int _line = p.Pane.usrScopeSonar.DepthLineY;
            PaneHarness.Mouse(p.Pane.usrScopeSonar, "OnMouseDown", _line + 1);
            PaneHarness.Mouse(p.Pane.usrScopeSonar, "OnMouseMove", 100);
            PaneHarness.Mouse(p.Pane.usrScopeSonar, "OnMouseUp", 100);
            // Released at 100, the line is shown at 97 while the saved setting holds 100.
            Assert.Equal(97, p.Pane.usrScopeSonar.DepthLineY);
            Assert.Equal("100", p.App.GetStringProperty("DepthLineY"));

            // The cursor depth follows the mouse: a quarter down the 32 m range is 8 m.
            PaneHarness.Mouse(p.Pane.usrScopeSonar, "OnMouseMove", p.Pane.pnlScopes.Height / 4);
            Assert.Equal("8.0", p.Pane.usrBarInfo.CursorDepth);
        }

        [Fact]
        public void FishIconsFilterAndAlarm()
        {
            // The fish keys start on their first child whatever the setting, so Off comes first.
            p.Press("btnDisplay", "btnFishIcons");
            p.Press(null, "btnFishIcons");
            Assert.Equal("On", p.Button("btnFishIcons").AdditionalButtonText);
            Assert.True(p.Pane.usrScopeSonar.ShowFishIcons);
            p.Press("btnSettings", "btnFishAlarm");
            p.Press(null, "btnFishAlarm");
            p.Press(null, "btnFishFilter");
            // Each press steps the fish filter; three presses go 1, 2, then back to 0.
            Assert.Equal(1, p.Pane.usrScopeSonar.FishFilter);
            p.Press(null, "btnFishFilter");
            p.Press(null, "btnFishFilter");
            Assert.Equal(0, p.Pane.usrScopeSonar.FishFilter);

            // The alarm text stays empty until pings with fish arrive.
            Assert.Equal("", p.Pane.usrBarInfo.FishAlarm);
            p.Ping(40);
            Assert.Equal("FISH ALARM", p.Pane.usrBarInfo.FishAlarm);
        }

        [Fact]
        public void ScrollSpeedSetsPingsPerColumnAndPauseStopsTheEchogram()
        {
            p.Ping(12);
            p.Press("btnSettings", "btnScrollSpeed");
            // The first press sets scroll speed 2.
            Assert.Equal(2, p.Pane.ScrollSpeed);
            int _columns = p.EchogramColumns;
            p.Ping(6);
            // At this speed six pings add two echogram columns.
            Assert.Equal(_columns + 2, p.EchogramColumns);

            p.Press(null, "btnScrollSpeed");
            p.Press(null, "btnScrollSpeed");
            p.Press(null, "btnScrollSpeed");
            // Three more presses reach Pause.
            Assert.Equal("Pause", p.Button("btnScrollSpeed").AdditionalButtonText);
            p.Ping(6);
            Assert.Equal(_columns + 2, p.EchogramColumns);
            // While paused, pings add no columns and the echogram shows the Paused message.
            Assert.Equal("Paused", p.Pane.usrScopeSonar.MessagePaused);
        }

        [Fact]
        public void PaletteFromMenuAndThemeAndColorsFetchAndSave()
        {
            // A new user on the Bright theme gets the White palette.
            Assert.Equal(Color.FromArgb(235, 235, 235).ToArgb(), p.Pane.usrRange.BackColor.ToArgb());
            p.Press("btnSettings", "btnPalette");
            // The menu's palette key switches to a palette with a black range background.
            Assert.Equal(Color.Black.ToArgb(), p.Pane.usrRange.BackColor.ToArgb());
            Assert.Equal(Color.FromArgb(255, 0, 255).ToArgb(), p.Pane.splScopes.BackColor.ToArgb());

            p.Pane.ApplyTheme("Dim");
            Assert.Equal(Color.FromArgb(20, 20, 20).ToArgb(), p.Pane.usrRange.BackColor.ToArgb());
            p.Pane.ApplyTheme("Bright");
            // Going back to the Bright theme restores the palette chosen from the menu, not the
            // new user's White.
            Assert.Equal(Color.Black.ToArgb(), p.Pane.usrRange.BackColor.ToArgb());

            // Saving palette 1 and fetching it again must return both the changed colour and the
            // font family.
            ColorsDataXML _colors = new ColorsDataXML();
            SounderPalette _palette = _colors.FetchColors(1);
            _palette.TraceBackground = Color.FromArgb(1, 2, 3);
            _palette.InfoFont = new Font(FontFamily.GenericMonospace, 12f);
            _colors.SaveColors(1, _palette);
            Assert.Equal(Color.FromArgb(1, 2, 3).ToArgb(), _colors.FetchColors(1).TraceBackground.ToArgb());
            Assert.Equal(FontFamily.GenericMonospace.Name, _colors.FetchColors(1).InfoFont.FontFamily.Name);
        }

        [Fact]
        public void SettingsAreKeptAcrossARestart()
        {
            p.Pane.ZoomEvent(Keys.Add);
            p.Press("btnSettings", "btnPalette");
            p.Press("btnDisplay", "btnDepthValue");
            p.Press("btnGainAndFilters", "btn50KHzThreshold");
            p.Slide(7);
            p.PopupKey("OK");
            // Disposing this harness before opening a new one on the same data folder stands for
            // the restart.
            p.Dispose();

            using (PaneHarness _restarted = new PaneHarness())
            {
                // The 2000 cm range set by the zoom key, the Manual mode, the palette, the hidden
                // depth value and the 50 kHz threshold must all come back.
                Assert.Equal(2000, _restarted.Pane.usrRange.Range);
                Assert.Equal("Manual", _restarted.Button("btnAuto").AdditionalButtonText);
                Assert.Equal(Color.Black.ToArgb(), _restarted.Pane.usrRange.BackColor.ToArgb());
                Assert.False(_restarted.Pane.usrScopeSonar.ShowDepthValue);
                _restarted.Press(null, "btnGainAndFilters");
                Assert.Equal("7", _restarted.Button("btn50KHzThreshold").AdditionalButtonText);
            }
        }

        [Fact]
        public void DepthUnitsAtStartAndOnChangeAndLanguageChange()
        {
            // A fresh data folder lets the new harness start from the Feet unit, not from settings
            // saved earlier.
            p.Dispose();
            TestEnvironment.NewDataFolder();
            Environment.SetEnvironmentVariable("NAVSUITE_DEPTH_UNIT", "Feet");
            // NauticalFormatProvider reads NAVSUITE_DEPTH_UNIT only when built and in Initialize,
            // so it has to be called after the variable changes.
            Torrimex.Navsuite.Common.UnitConversion.NauticalFormatProvider.Instance.Initialize();
            try
            {
                using (PaneHarness _feet = new PaneHarness())
                {
                    Assert.Equal("DBT ft", _feet.Pane.usrBarInfo.Units);
                    Assert.Equal(100, _feet.Pane.usrRange.RangeCurrentUnits);
                    PaneHarness.Mouse(_feet.Pane.usrScopeSonar, "OnMouseMove", _feet.Pane.pnlScopes.Height / 2);
                    // Halfway down a 100 ft range reads 50.0 ft.
                    Assert.Equal("50.0", _feet.Pane.usrBarInfo.CursorDepth);

                    Environment.SetEnvironmentVariable("NAVSUITE_DEPTH_UNIT", "Meters");
                    // Publish runs each handler marked for this event type synchronously, passing
                    // the event or its DepthUnits value, so the assertions right after see the
                    // change.
                    Torrimex.Navsuite.EventMediator.EventMediatorFacade.Publish(
                        new Torrimex.Navsuite.Common.UnitConversion.UnitsDepthChangedEventArgs(Torrimex.Navsuite.Common.DepthUnits.Meters));
                    Assert.Equal("DBT m", _feet.Pane.usrBarInfo.Units);
                    Assert.Equal(8000, _feet.Unit.RangeCm);

                    // A language change sets the pane up again from the saved settings.
                    _feet.App.SetStringProperty("ColorPalette", "10");
                    Torrimex.Navsuite.EventMediator.EventMediatorFacade.Publish(
                        new Torrimex.Navsuite.EventMediatorPublishableEvents.SystemLanguageChangedEventArgs("English"));
                    Assert.Equal(Color.Black.ToArgb(), _feet.Pane.usrRange.BackColor.ToArgb());
                }
            }
            finally
            {
                // Restoring the variable and re-reading it puts later tests back on the default
                // Meters.
                Environment.SetEnvironmentVariable("NAVSUITE_DEPTH_UNIT", null);
                Torrimex.Navsuite.Common.UnitConversion.NauticalFormatProvider.Instance.Initialize();
            }
        }

        [Fact]
        public void SubscriptionsBottomLockWindowAndRecoveryFromAnIncompatibleRange()
        {
            // Bottom lock: the left subscription's window follows the bottom, drawn at three
            // quarters of the left echogram.
            p.Ping(9);
            // Two presses of the splits key reach bottom lock, as in the display mode test.
            p.Press("btnRangeZoomSplit", "btnSonarSplits");
            p.Press(null, "btnSonarSplits");
            p.Ping(6);
            Assert.True(EchogramLevel(p, p.Pane.usrScopeSonarLeft, 3 / 4.0) > 10);

            // Another client leaves the unit on a range too short for this pane: after more than 25
            // such pings the pane shows no data and steps its range up (16 to 20 m), which the
            // unit is then told, and the data comes back.
            p.Unit.SetDepthRange(false, 1000);
            // 26 pings is one more than the 25 the pane tolerates on an incompatible range.
            p.Ping(26);
            Assert.True(p.Pane.usrScopeSonar.IsModeNoData);
            // Here the unit is given 4000 cm for the pane's new 2000 cm range.
            Assert.Equal(4000, p.Unit.RangeCm);
            p.Ping(2);
            Assert.False(p.Pane.usrScopeSonar.IsModeNoData);
            Assert.Equal(2000, p.Pane.usrRange.Range);
        }

        /// <summary>Which of the palette's 17 trace colours a pixel has (0 for none).</summary>
        private static int TraceLevel(PaneHarness prPane, Color prPixel)
        {
            SounderPalette _palette = prPane.Pane.usrScopeSonar.SounderPalette;
            // Looks the colours up by name, TraceColor1 to TraceColor17, through reflection, and
            // compares them by ARGB value.
            for (int i = 1; i <= 17; i++)
            {
                if (((Color)typeof(SounderPalette).GetProperty("TraceColor" + i).GetValue(_palette, null)).ToArgb() == prPixel.ToArgb())
                {
                    return i;
                }
            }
            // A background or other colour outside the trace colours counts as level 0.
            return 0;
        }
    }
}
