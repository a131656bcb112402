/*
 * Runs a life simulation on an 800 by 600 grid and shows it as an image. A looping delegate waits
 * on fRunningEvent and has the dispatcher run p_Timer about every 13 ms. Each tick copies control
 * values into fields, gives every life a turn through p_Move and p_Reproduce, applies aging, drops
 * dead or erased lives in p_RemoveSome and repaints in p_Render. The static List, ActiveCount and
 * PixelMatrix must agree: List[0..ActiveCount) holds the live lives, and each one's X, Y cell
 * refers back to it.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using Pfz.Drawing;
using Pfz.Drawing.Wpf;
using Pfz.Drawing.Wpf.Extensions;
using Pfz.Threading;
using System.Threading;
using Pfz.Drawing.Extensions;
using Pfz.Drawing.Extensions.ManagedBitmapRgb24Extensions;

namespace WpfSimpleLifeSimulation
{
    public partial class WindowShow : Window
    {
        public const int ImageWidth = 800;
        public const int ImageHeight = 600;

        public static WindowShow Value;
        /// <summary>
        /// Signaled means running; the tick loop blocks in WaitOne while it is reset. It starts
        /// signaled, so ticks begin at once.
        /// </summary>
        public ManualResetEvent fRunningEvent = new ManualResetEvent(initialState: true);
        /// <summary>
        /// Each cell holds the Life standing on it or null; a live Life's X and Y name the cell
        /// that refers back to it.
        /// </summary>
        internal static ManagedBitmap<Life> PixelMatrix;
        internal static ManagedBitmap<Rgb24> fPixelArray;

        /// <summary>
        /// One slot per cell, so appends cannot overrun while each life owns its own cell; only the
        /// first ActiveCount slots are read.
        /// </summary>
        internal static Life[] List;
        internal static int ActiveCount;

        private OpenFileDialog fOpenDialog = new OpenFileDialog();
        private SaveFileDialog fSaveFileDialog = new SaveFileDialog();
        internal static Random fRandom = new Random();

        /// <summary>
        /// Settings copied from the controls at the start of each tick; fEvolveTendancy only feeds
        /// fTendancyRandom.
        /// </summary>
        private int fMaxCount;
        private int fAttackDifference;
        private int fEvolveTendancy;
        private int fDecayTendancy;
        private int fTendancyRandom;
        private int fAging;
        private bool fEatEnemy;
        private bool fMove;
        private bool fImageCorrosion;
        private bool fMustAgeToReproduce;

        private bool fIsDown;
        private int fX;
        private int fY;

        public WindowShow()
        {
            InitializeComponent();

            // Idle priority lets the endless tick loop yield CPU to other processes.
            System.Diagnostics.Process.GetCurrentProcess().PriorityClass =
                System.Diagnostics.ProcessPriorityClass.Idle;

            PixelMatrix = new ManagedBitmap<Life>(ImageWidth, ImageHeight);
            fPixelArray = new ManagedBitmap<Rgb24>(ImageWidth, ImageHeight);
            List = new Life[ImageWidth * ImageHeight];
            i_Initialize();
            p_Render();

            tabControl.SelectedIndex = 1;

            // Dispatcher.Invoke runs p_Timer on the window's dispatcher and waits for it, so ticks
            // never overlap each other or the button and mouse handlers; the 13 ms sleep comes
            // after each tick's work.
            UnlimitedThreadPool.Run(delegate
                {
                    while(true)
                    {
                        fRunningEvent.WaitOne();
                        if (Dispatcher.HasShutdownStarted)
                            break;
                        Dispatcher.Invoke(new Action(p_Timer));
                        Thread.Sleep(13);
                    }
                });
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Signaling after close wakes a loop paused in WaitOne, so it can reach the shutdown
            // check instead of blocking forever.
            fRunningEvent.Set();
        }

        /// <summary>
        /// Clears the grid and seeds the initial count plus a random number below the additional
        /// count. Traits are drawn from min to max - 1, so min 50 and max 100 give 50 to 99; if max
        /// is not above min, every trait equals min.
        /// </summary>
        internal void i_Initialize()
        {
            Life[] pixels = PixelMatrix.PixelArray;

            for (int i = 0, to = pixels.Length; i < to; i++)
            {
                pixels[i] = null;
            }

            int initialDotsCount = sliderInitialDots.Value;
            int additionalDotsCount = sliderAdditionalDots.Value;
            ActiveCount = initialDotsCount + fRandom.Next(additionalDotsCount);

            int minimumValue = sliderMinimumInitialTraits.Value;
            int maxValue = sliderMaximumInitialTraits.Value;

            if (maxValue < minimumValue)
                maxValue = minimumValue;

            int intervalValue = maxValue - minimumValue;

            for (int index = 0; index < ActiveCount; index++)
            {
                var life = new Life();

                life.Strength = minimumValue;
                life.Speed = minimumValue;
                life.Resistence = minimumValue;

                if (intervalValue > 0)
                {
                    life.Strength += fRandom.Next(intervalValue);
                    life.Speed += fRandom.Next(intervalValue);
                    life.Resistence += fRandom.Next(intervalValue);
                }

                life.Health = life.Resistence;

                int x,y;
                // Retries random cells until an empty one turns up, so it only ends while fewer
                // lives than cells are requested.
                do
                {
                    x = fRandom.Next(ImageWidth);
                    y = fRandom.Next(ImageHeight);
                } while (PixelMatrix[x, y] != null);

                life.X = x;
                life.Y = y;

                List[index] = life;
                PixelMatrix[x, y] = life;
            }


        }

        /// <summary>
        /// Paints red = Strength, green = Speed, blue = Resistence and empty cells black, then sets
        /// the result as the image source. Loading reads this mapping back and treats black as
        /// empty, so a life with all three traits at 0 is lost across a save and load.
        /// </summary>
        private void p_Render()
        {
            Life[] pixels = PixelMatrix.PixelArray;
            Rgb24[] colorPixels = fPixelArray.PixelArray;
            

            for (int count = colorPixels.Length, index = 0; index < count; index++)
            {
                Life life = pixels[index];
                if (life == null)
                    colorPixels[index] = default(Rgb24);
                else
                {
                    colorPixels[index] = new Rgb24(
                      (byte)life.Strength,
                      (byte)life.Speed,
                      (byte)life.Resistence);
                }
            }
            var bitmap = fPixelArray.CreateBitmapSource();

            image.Source = bitmap;
        }

        /// <summary>
        /// One turn: pick a random nearby cell. An empty cell gets a child, or at the population
        /// cap the life may move there. An occupied cell may be attacked and, if its life is
        /// killed, turned into the attacker's child.
        /// </summary>
        private void p_Move(Life life)
        {
            // Under fMustAgeToReproduce, the age needed to spawn grows with the traits: 100, 100,
            // 100 gives 300 / 50 + 5 = 11. Age only counts up while below that minimum.
            int minimumAge = 0;
            if (fMustAgeToReproduce)
            {
                minimumAge = (life.Strength + life.Speed + life.Resistence) / 50 + 5;
            }

            if (life.Age < minimumAge)
            {
                life.Age++;
            }

            // Reach grows with speed: speed 0 to 29 gives 1 cell, 255 gives 255 / 30 + 1 = 9;
            // corrosion mode always uses 1.
            int r = 1;
            if (!fImageCorrosion)
            {
                r = life.Speed / 30 + 1;
            }

            int otherX = Math.Max(0, Math.Min(ImageWidth - 1, life.X + fRandom.Next(r * 2 + 1) - r));
            int otherY;
            if (fImageCorrosion)
            {
                // Corrosion mode steps 0 to 4 rows toward larger Y only, so lives spread downward.
                otherY = Math.Max(0, Math.Min(ImageHeight - 1, life.Y + fRandom.Next(5)));
            }
            else
            {
                otherY = Math.Max(0, Math.Min(ImageHeight - 1, life.Y + fRandom.Next(r * 2 + 1) - r));
            }

            if ((otherX == life.X) && (otherY == life.Y))
                return;

            Life otherLife = PixelMatrix[otherX, otherY];

            // Empty target: too young does nothing; at the fMaxCount cap the life can only move,
            // and only with fMove; otherwise a child fills the cell.
            if (otherLife == null)
            {
                // spawn

                if (life.Age < minimumAge)
                    return;

                if (ActiveCount >= fMaxCount)
                {
                    if (!fMove)
                        return;

                    // move
                    PixelMatrix[life.X, life.Y] = null;
                    PixelMatrix[otherX, otherY] = life;
                    life.X = otherX;
                    life.Y = otherY;
                    return;
                }

                otherLife = new Life();

                // Appended at the end; p_Timer walks down from the old count, so a newborn takes
                // no turn in the tick it is born.
                List[ActiveCount] = otherLife;
                ActiveCount++;

                p_Reproduce(life, otherLife);

                otherLife.X = otherX;
                otherLife.Y = otherY;

                PixelMatrix[otherX, otherY] = otherLife;
                return;
            }

            if (fImageCorrosion)
                return;

            // Only lives at least fAttackDifference apart by CompareTo are attacked; a difference
            // of 10 against a threshold of 20 spares the neighbor.
            int difference = life.CompareTo(otherLife);

            if (difference < fAttackDifference)
                return;

            // Strength plus a random bonus up to half of it, minus the target's resistance: 100
            // against 80 gives 20 to 69. Health of exactly 0 still survives.
            int attack = life.Strength + fRandom.Next(life.Strength) / 2 - otherLife.Resistence;

            if (attack <= 0)
                return;

            otherLife.Health -= attack;

            if (otherLife.Health >= 0)
                return;

            if (fEatEnemy)
            {
                life.Health += attack;

                if (otherLife.Strength > life.Strength)
                    life.Strength = otherLife.Strength;

                if (otherLife.Speed > life.Speed)
                    life.Speed = otherLife.Speed;

                if (otherLife.Resistence > life.Resistence)
                    life.Resistence = otherLife.Resistence;
            }

            // p_Reproduce rewrites the victim in place, so it stays in List and on the grid as the
            // attacker's child. If the attacker is too young, the victim keeps its negative health
            // and p_RemoveSome drops it this tick.
            if (life.Age >= minimumAge)
            {
                p_Reproduce(life, otherLife);
            }

        }

        /// <summary>
        /// Each child trait is the parent's plus Next(evolve + decay + 1) - decay, clamped to
        /// 0..255: parent 100 with evolve 3 and decay 2 gives 98 to 103. It reads fTendancyRandom
        /// and fDecayTendancy as set by p_Timer.
        /// </summary>
        private void p_Reproduce(Life life, Life otherLife)
        {
            // The parent loses 5 age, floored at 0, so under fMustAgeToReproduce it waits about 5
            // ticks before spawning again.
            if (life.Age > 5)
            {
                life.Age -= 5;
            }
            else
            {
                life.Age = 0;
            }

            otherLife.Age = 0;
            otherLife.Strength = Math.Max(0, Math.Min(255,
                life.Strength + fRandom.Next(fTendancyRandom) - fDecayTendancy));
            otherLife.Speed = Math.Max(0, Math.Min(255,
                life.Speed + fRandom.Next(fTendancyRandom) - fDecayTendancy));
            otherLife.Resistence = Math.Max(0, Math.Min(255,
                life.Resistence + fRandom.Next(fTendancyRandom) - fDecayTendancy));

            if (fImageCorrosion)
            {
                otherLife.Health = otherLife.Strength + otherLife.Speed + otherLife.Resistence;
            }
            else
            {
                otherLife.Health = otherLife.Resistence;
            }
        }

        private void p_Timer()
        {
            fMaxCount = numMaximumLives.Value;
            fAttackDifference = numAttackDifference.Value;
            fEvolveTendancy = numTendancyToEvolve.Value;
            fDecayTendancy = numTendancyToDecay.Value;
            fTendancyRandom = fEvolveTendancy + fDecayTendancy + 1;
            fAging = numAging.Value;

            fEatEnemy = checkEatEnemy.IsChecked.GetValueOrDefault();
            fMove = checkMove.IsChecked.GetValueOrDefault();
            fImageCorrosion = checkImageCorrosion.IsChecked.GetValueOrDefault();
            fMustAgeToReproduce = checkMustAgeToReproduce.IsChecked.GetValueOrDefault();

            // Lives killed earlier in this walk still take their turn; removal waits for
            // p_RemoveSome.
            for (int index = ActiveCount - 1; index >= 0; index--)
            {
                Life life = List[index];
                p_Move(life);
            }

            for (int index = ActiveCount - 1; index >= 0; index--)
            {
                Life life = List[index];
                if (!fImageCorrosion || life.Y > 0)
                {
                    // A roll of 0 to fAging scaled by (255 - a roll below resistance) / 255:
                    // fAging 10 rolling 10 and resistance 200 rolling 150 gives 10 * 105 / 255 =
                    // 4. Corrosion mode spares the top row.
                    life.Health -= (fRandom.Next(fAging + 1) 
                        * (255 - fRandom.Next(life.Resistence))) / 255;
                }
            }

            p_RemoveSome();

            p_Render();
        }

        /// <summary>
        /// The first pass nulls each removed life's slot and cell; the second pass packs survivors
        /// down in order. A, null, B, null, C becomes A, B, C, and ActiveCount drops from 5 to 3;
        /// later slots keep stale references.
        /// </summary>
        private void p_RemoveSome()
        {
            for (int i = 0; i < ActiveCount; i++)
            {
                var life = List[i];

                // Removed if health is negative or, while the button is held, if closer than 50
                // units to the pointer.
                bool remove = 
                    (life.Health < 0)
                    ||
                    (
                        fIsDown
                        &&
                        Math.Sqrt((life.X - fX)*(life.X - fX) + (life.Y - fY)*(life.Y - fY)) < 50.0
                    );

                if (remove)
                {
                    List[i] = null;
                    PixelMatrix[life.X, life.Y] = null;
                }
            }

            int shift = 0;
            for (int index = 0; index < ActiveCount; index++)
            {
                Life life = List[index];
                if (life == null)
                    shift++;
                else
                    List[index - shift] = List[index];
            }

            ActiveCount -= shift;
        }

        private void buttonRestart_Click(object sender, RoutedEventArgs e)
        {
            i_Initialize();
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void buttonLoad_Click(object sender, RoutedEventArgs e)
        {
            // WaitOne(0) tests, without blocking, whether the loop runs; it is paused for the
            // dialog and load and resumed in finally only if it was running.
            bool wasRunning = fRunningEvent.WaitOne(0);

            try
            {
                if (wasRunning)
                    fRunningEvent.Reset();

                if (fOpenDialog.ShowDialog() != true)
                    return;

                try
                {
                    using (System.Drawing.Image image = System.Drawing.Image.FromFile(fOpenDialog.FileName))
                    {
                        var bitmap = (System.Drawing.Bitmap)image;
                        if ((bitmap.Width != ImageWidth) || (bitmap.Height != ImageHeight)
                                || (bitmap.PixelFormat != System.Drawing.Imaging.PixelFormat.Format24bppRgb))
                        {
                            System.Drawing.Bitmap newBitmap
                              = new System.Drawing.Bitmap(ImageWidth, ImageHeight,
                                   System.Drawing.Imaging.PixelFormat.Format24bppRgb);

                            using (var graphics = System.Drawing.Graphics.FromImage(newBitmap))
                            {
                                // Drawn at its own size from the top-left, not scaled, so larger
                                // images are cropped to 800 by 600.
                                graphics.DrawImage(bitmap,
                                    new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height));
                            }
                            bitmap = newBitmap;
                        }

                        bool imageCorrosion = checkImageCorrosion.IsChecked.GetValueOrDefault();

                        // ActiveCount restarts at 0, and the callback below appends one life per
                        // non-black pixel, returning null for black; red, green and blue become
                        // strength, speed and resistance, as p_Render paints them.
                        ActiveCount = 0;
                        PixelMatrix
                          .CopyFromRgb24(bitmap,
                              delegate(System.Drawing.Point point, Rgb24 rgb)
                              {
                                  if ((rgb.Red == 0) && (rgb.Green == 0) && (rgb.Blue == 0))
                                      return null;

                                  var life = new Life();

                                  List[ActiveCount] = life;
                                  ActiveCount++;

                                  life.Strength = rgb.Red;
                                  life.Speed = rgb.Green;
                                  life.Resistence = rgb.Blue;
                                  if (imageCorrosion)
                                  {
                                      life.Health = rgb.Red + rgb.Green + rgb.Blue;
                                  }
                                  else
                                  {
                                      life.Health = rgb.Blue;
                                  }

                                  life.X = point.X;
                                  life.Y = point.Y;

                                  return life;
                              });
                        if (bitmap != image)
                            bitmap.Dispose();
                    }
                }
                catch(Exception exception)
                {
                    MessageBox.Show(exception.Message, exception.GetType().FullName);
                }

            }
            finally
            {
                if (wasRunning)
                    fRunningEvent.Set();
            }
        }

        private void buttonSave_Click(object sender, RoutedEventArgs e)
        {
            bool wasRunning = fRunningEvent.WaitOne(0);

            try
            {
                if (wasRunning)
                    fRunningEvent.Reset();

                try
                {
                    if (fSaveFileDialog.ShowDialog() != true)
                        return;

                    using (var bitmap = fPixelArray.CreateBitmapRgb24())
                    {
                        bitmap.Save(fSaveFileDialog.FileName);
                    }
                }
                catch (Exception exception)
                {
                    MessageBox.Show(exception.Message, exception.GetType().FullName);
                }
            }
            finally
            {
                if (wasRunning)
                    fRunningEvent.Set();
            }
        }

        private void checkRunning_Checked(object sender, RoutedEventArgs e)
        {
            fRunningEvent.Set();
        }

        private void checkRunning_Unchecked(object sender, RoutedEventArgs e)
        {
            fRunningEvent.Reset();
        }

        /// <summary>
        /// While running, the next tick erases around the pointer; while paused no tick comes, so
        /// removal and repaint run at once.
        /// </summary>
        private void image_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            fIsDown = true;
            var position = e.GetPosition(image);
            fX = (int)position.X;
            fY = (int)position.Y;
            if (!fRunningEvent.WaitOne(0))
            {
                p_RemoveSome();
                p_Render();
            }
        }

        /// <summary>
        /// Tracks the pointer even with the button up; when paused, each move still runs a removal
        /// pass and a repaint.
        /// </summary>
        private void image_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var position = e.GetPosition(image);
            fX = (int)position.X;
            fY = (int)position.Y;
            if (!fRunningEvent.WaitOne(0))
            {
                p_RemoveSome();
                p_Render();
            }
        }

        private void image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            fIsDown = false;
        }
    }
}
