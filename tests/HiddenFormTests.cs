using System;
using System.Threading;
using System.Windows.Forms;
using Ixlanix.WinForm.HiddenForm;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZalnodorCATControl.Tests
{
    public class HiddenFormTests
    {
        /// <summary>
        /// Runs an action on a thread of its own with a single-threaded apartment, as a
        /// Windows Forms program's main thread, and rethrows what it threw.
        /// </summary>
        internal static void RunOnStaThread(Action action)
        {
            Exception thrown = null;
            Thread thread = new Thread(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    thrown = ex;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(TimeSpan.FromSeconds(30)), "the form thread did not end");
            if (thrown != null)
            {
                throw new Exception("The form thread threw.", thrown);
            }
        }

        [Fact]
        public void HiddenGivesToolWindowAndPopupStylesAtZeroSize()
        {
            CreateParams hidden = new CreateParams { ExStyle = 0x00040000, Style = 0x10000000, Width = 300, Height = 200 }.Hidden();

            Assert.Equal(0x00000080, hidden.ExStyle);
            Assert.Equal(unchecked((int)0x80000000), hidden.Style);
            Assert.Equal(0, hidden.Width);
            Assert.Equal(0, hidden.Height);
        }

        [Fact]
        public void MessageLoopEndsWhenTheMainHiddenFormCloses()
        {
            bool loaded = false;
            RunOnStaThread(() =>
            {
                MainHiddenForm mainForm = new MainHiddenForm();
                mainForm.Load += (sender, e) =>
                {
                    loaded = true;
                    mainForm.BeginInvoke(new Action(mainForm.Close));
                };
                Application.Run(new HiddenContext(mainForm));
            });

            Assert.True(loaded);
        }

        [Fact]
        public void HiddenFormLoadsWithTheStandInAndStaysHidden()
        {
            bool loaded = false;
            RunOnStaThread(() =>
            {
                using (HiddenForm hiddenForm = new HiddenForm())
                {
                    // Runs after HiddenForm's own Load handler, so only when SetParent returned.
                    hiddenForm.Load += (sender, e) => loaded = true;
                    hiddenForm.Show();
                    Assert.True(hiddenForm.Width <= 1 && hiddenForm.Height <= 1, $"size {hiddenForm.Size}");
                }
            });

            Assert.True(loaded);
        }
    }
}
