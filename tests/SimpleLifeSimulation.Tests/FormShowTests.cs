/*
 * Tests the life simulation's windows by calling their private event handlers through reflection
 * and then checking the static population state. OnUiThread queues every test body to one
 * background thread, which runs them one at a time and creates and owns every window. A test first
 * sets the shared FormParameters controls through SetStart and SetRules. It then builds a fresh
 * FormShow with Start and reads FormShow.List, ActiveCount, PixelMatrix and the private canvas
 * bitmap. Tests that open a file dialog first arm a timer with AnswerFileDialog, because the
 * handler blocks inside the modal dialog on that same thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using WpfSimpleLifeSimulation;
using Xunit;

namespace SimpleLifeSimulation.Tests
{
	/// <summary>
	/// Drives FormShow and FormParameters as Program joins them; the tests share their static
	/// state and windows, so they stay in this one class, which xunit runs in sequence, and each
	/// runs on the one thread that owns the windows.
	/// </summary>
	public class FormShowTests
	{
		/// <summary>
		/// Built once when the class is first used, so the thread starts once and every later test
		/// posts to the same queue.
		/// </summary>
		private static readonly BlockingCollection<Action> fUiWork = StartUiThread();
		/// <summary>
		/// CreateDirectory returns the existing folder when it is already there, so repeated runs
		/// reuse it.
		/// </summary>
		private static readonly string fFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "SimpleLifeSimulation.Tests")).FullName;
		private static FormParameters Parameters
		{
			get { return FormParameters.Value; }
		}

		[Fact]
		public void StartPutsDownTheSetPopulationAndDrawsIt()
		{
			OnUiThread(() =>
			{
				// At least 300 dots plus up to 200 more, with each trait from 40 up to 90
				// exclusive; the asserts below check this as 300 to 499 and 40 to 89.
				SetStart(300, 200, 40, 90);
				using (FormShow form = Start())
				{
					form.Show();
					Assert.True(Parameters.Visible);
					Assert.Equal(new Size(800, 600), form.ClientSize);

					Life[] dots = Dots();
					Assert.InRange(dots.Length, 300, 499);
					Bitmap canvas = Canvas(form);
					foreach (Life dot in dots)
					{
						Assert.All(new[] { dot.Strength, dot.Speed, dot.Resistence }, trait => Assert.InRange(trait, 40, 89));
						Assert.Equal(dot.Resistence, dot.Health);
						Assert.Same(dot, FormShow.PixelMatrix[dot.X, dot.Y]);
						// Each dot is one pixel whose red, green and blue are its strength, speed
						// and resistance.
						Assert.Equal(Color.FromArgb(dot.Strength, dot.Speed, dot.Resistence).ToArgb(), canvas.GetPixel(dot.X, dot.Y).ToArgb());
					}
				}
			});
		}

		[Fact]
		public void TickBreedsOnlyBelowMaximumLivesAndRemovesTheDead()
		{
			OnUiThread(() =>
			{
				SetStart(300, 0, 40, 90);
				SetRules(attackDifference: 765, aging: 0);
				using (FormShow form = Start())
				{
					int count = FormShow.ActiveCount;
					// With the limit equal to the present count, a tick must not breed, so the
					// count stays the same.
					Parameters.numMaximumLives.Value = count;
					Invoke(form, "timer1_Tick");
					Assert.Equal(count, FormShow.ActiveCount);

					Life dead = FormShow.List[0];
					// Negative health marks the dot dead. The next tick must drop it from List and
					// clear its cell, and with the limit raised it must also breed.
					dead.Health = -1;
					Parameters.numMaximumLives.Value = 100000;
					Invoke(form, "timer1_Tick");
					Assert.DoesNotContain(Dots(), dot => dot == dead);
					Assert.Null(FormShow.PixelMatrix[dead.X, dead.Y]);
					Assert.True(FormShow.ActiveCount > count);
					Assert.All(Dots(), dot => Assert.Same(dot, FormShow.PixelMatrix[dot.X, dot.Y]));
				}
			});
		}

		[Fact]
		public void AKillConvertsTheLoserInPlaceAndFeedsTheEater()
		{
			OnUiThread(() =>
			{
				SetStart(0, 0, 0, 0);
				SetRules(attackDifference: 30, aging: 0);
				Parameters.numTendancyToEvolve.Value = 0;
				Parameters.numTendancyToDecay.Value = 0;
				Parameters.checkEatEnemy.Checked = true;
				using (FormShow form = Start())
				{
					// A slow strong dot ringed by eight weak ones that can neither hurt it nor breed.
					var eater = new Life { X = 100, Y = 100, Strength = 200, Resistence = 200, Health = 200 };
					// The population is built by hand, setting List, PixelMatrix and ActiveCount
					// together so that each listed dot sits in its own cell.
					FormShow.List[0] = eater;
					FormShow.PixelMatrix[100, 100] = eater;
					FormShow.ActiveCount = 1;
					// Fills the eight cells around (100, 100), skipping the centre the eater
					// holds, which gives nine dots.
					for (int x = 99; x <= 101; x++)
					{
						for (int y = 99; y <= 101; y++)
						{
							if (FormShow.PixelMatrix[x, y] == null)
							{
								var weak = new Life { X = x, Y = y };
								FormShow.List[FormShow.ActiveCount++] = weak;
								FormShow.PixelMatrix[x, y] = weak;
							}
						}
					}
					// The limit equals the nine dots, so no tick can breed and the count can
					// change only through death.
					Parameters.numMaximumLives.Value = 9;

					// Ticks until the eater's health first changes, at most 50 times.
					for (int tick = 0; tick < 50 && eater.Health == 200; tick++)
					{
						Invoke(form, "timer1_Tick");
					}
					Assert.True(eater.Health > 200);
					Assert.Equal(9, FormShow.ActiveCount);
					Life converted = Dots().First(dot => dot != eater && dot.Strength == 200);
					// The loser stays in its cell with the eater's strength and resistance, zero
					// speed and age, and health equal to that resistance of 200.
					Assert.Equal(new[] { 200, 0, 200, 200, 0 }, new[] { converted.Strength, converted.Speed, converted.Resistence, converted.Health, converted.Age });
					Assert.Same(converted, FormShow.PixelMatrix[converted.X, converted.Y]);
				}
				// Resets the checkbox because Parameters is shared with the tests that run later.
				Parameters.checkEatEnemy.Checked = false;
			});
		}

		[Fact]
		public void LoadImageTurnsNonBlackPixelsIntoDotsAndReportsABadFile()
		{
			OnUiThread(() =>
			{
				SetStart(100, 0, 40, 90);
				string picture = Path.Combine(fFolder, "picture.png");
				// A 30 by 20 black picture with two coloured pixels; black pixels must give no
				// dot.
				using (var bitmap = new Bitmap(30, 20))
				{
					using (Graphics g = Graphics.FromImage(bitmap))
					{
						g.Clear(Color.Black);
					}
					bitmap.SetPixel(5, 2, Color.FromArgb(200, 40, 90));
					bitmap.SetPixel(25, 15, Color.FromArgb(1, 2, 3));
					bitmap.Save(picture, ImageFormat.Png);
				}
				using (FormShow form = Start())
				{
					AnswerFileDialog(form, "openFileDialog", "picture.png");
					Invoke(form, "loadImageToolStripMenuItem_Click");
					Life[] dots = Dots();
					// Dots come in row order, so (5, 2) comes before (25, 15). Red, green and blue
					// become strength, speed and resistance, and health starts at the resistance.
					Assert.Equal(new[] { 5, 2, 200, 40, 90, 90 }, new[] { dots[0].X, dots[0].Y, dots[0].Strength, dots[0].Speed, dots[0].Resistence, dots[0].Health });
					Assert.Equal(new[] { 25, 15, 1, 2, 3, 3 }, new[] { dots[1].X, dots[1].Y, dots[1].Strength, dots[1].Speed, dots[1].Resistence, dots[1].Health });
					Assert.Equal(2, dots.Length);
					Assert.Same(dots[1], FormShow.PixelMatrix[25, 15]);
					Assert.True(form.timer1.Enabled);

					// Text saved under a .png name cannot be loaded, so the handler must show an
					// error whose caption ends in "Exception" and leave the dots as they were.
					File.WriteAllText(picture, "no image");
					string caption = null;
					AnswerFileDialog(form, "openFileDialog", "picture.png", dialog => caption = dialog.Text);
					Invoke(form, "loadImageToolStripMenuItem_Click");
					Assert.EndsWith("Exception", caption);
					Assert.True(dots.SequenceEqual(Dots()));
				}
				File.Delete(picture);
			});
		}

		[Fact]
		public void SaveImageWritesTheCanvasAsAJpeg()
		{
			OnUiThread(() =>
			{
				SetStart(100, 0, 40, 90);
				string file = Path.Combine(fFolder, "canvas.jpg");
				// Removes a file left by an earlier run, so that only this save can make the
				// checks below pass; File.Delete does nothing when the file is missing.
				File.Delete(file);
				using (FormShow form = Start())
				{
					AnswerFileDialog(form, "saveFileDialog", "canvas.jpg");
					Invoke(form, "saveImageToolStripMenuItem_Click");
				}
				// Disposed before the File.Delete below, since Image.FromFile keeps the file open
				// until then.
				using (Image saved = Image.FromFile(file))
				{
					Assert.Equal(ImageFormat.Jpeg.Guid, saved.RawFormat.Guid);
					Assert.Equal(new Size(800, 600), saved.Size);
				}
				File.Delete(file);
			});
		}

		[Fact]
		public void WhilePausedALeftPressErasesEveryDotWithin50PixelsAtOnce()
		{
			OnUiThread(() =>
			{
				// Enough dots that some lie near (400, 300), which the Contains assert below
				// requires.
				SetStart(5000, 0, 40, 90);
				using (FormShow form = Start())
				{
					// Unchecking the box stops the timer, so any erasing must come from the mouse
					// handlers themselves and not from a tick.
					Parameters.checkRunning.Checked = false;
					Assert.False(form.timer1.Enabled);
					Life[] before = Dots();

					Invoke(form, "Form1_MouseDown", new MouseEventArgs(MouseButtons.Left, 1, 400, 300, 0));
					Invoke(form, "Form1_MouseUp", new MouseEventArgs(MouseButtons.Left, 1, 400, 300, 0));

					Life[] after = Dots();
					Bitmap canvas = Canvas(form);
					// Strictly under 50 pixels from the press point, so a dot at exactly 50 must
					// stay.
					Func<Life, bool> near = dot => Math.Sqrt((dot.X - 400) * (dot.X - 400) + (dot.Y - 300) * (dot.Y - 300)) < 50;
					Assert.Contains(before, dot => near(dot));
					// The dots that survive must also keep their order in List.
					Assert.True(before.Where(dot => !near(dot)).SequenceEqual(after));
					Assert.All(before.Where(near), dot => Assert.Equal(Color.Black.ToArgb(), canvas.GetPixel(dot.X, dot.Y).ToArgb()));

					Parameters.checkRunning.Checked = true;
					Assert.True(form.timer1.Enabled);
				}
			});
		}

		[Fact]
		public void RestartPutsDownANewPopulationWithTheMinimumTraitsWhenTheRangeIsInverted()
		{
			OnUiThread(() =>
			{
				SetStart(100, 0, 40, 90);
				using (FormShow form = Start())
				{
					Life[] before = Dots();
					// Minimum 60 is above maximum 30, so every trait must be 60; with no
					// additional dots, exactly 250 are placed.
					SetStart(250, 0, 60, 30);
					Invoke(Parameters, "buttonRestart_Click");
					Life[] after = Dots();
					Assert.Equal(250, after.Length);
					Assert.Empty(after.Intersect(before));
					Assert.All(after, dot => Assert.Equal(new[] { 60, 60, 60 }, new[] { dot.Strength, dot.Speed, dot.Resistence }));
					// Counts the filled cells, so the old dots must be gone from the matrix as
					// well as from List.
					Assert.Equal(250, FormShow.PixelMatrix.PixelArray.Count(cell => cell != null));
				}
			});
		}

		private static BlockingCollection<Action> StartUiThread()
		{
			// The queue is never completed, so the loop below keeps waiting for work for the life
			// of the process.
			var work = new BlockingCollection<Action>();
			var thread = new Thread(() =>
			{
				foreach (Action action in work.GetConsumingEnumerable())
				{
					action();
				}
			});
			// A background thread does not keep the test process alive after the last test.
			thread.IsBackground = true;
			thread.Start();
			return work;
		}

		private static void OnUiThread(Action test)
		{
			ExceptionDispatchInfo failure = null;
			using (var done = new ManualResetEventSlim())
			{
				fUiWork.Add(() =>
				{
					try
					{
						test();
					}
					catch (Exception exception)
					{
						// Capture keeps the original stack trace for the rethrow below, so a
						// failed assert reports where it failed.
						failure = ExceptionDispatchInfo.Capture(exception);
					}
					// Set after the catch, so a failing test still releases the waiting caller
					// instead of hanging it.
					done.Set();
				});
				done.Wait();
			}
			if (failure != null)
			{
				failure.Throw();
			}
		}

		private void SetStart(int dots, int additionalDots, int minimumTraits, int maximumTraits)
		{
			// NumericUpDown throws ArgumentOutOfRangeException for a value outside its Minimum and
			// Maximum.
			Parameters.numMinimumInitialDots.Value = dots;
			Parameters.numAdditionalInitialDots.Value = additionalDots;
			Parameters.numMinimumInitialTraits.Value = minimumTraits;
			Parameters.numMaximumInitialTraits.Value = maximumTraits;
		}

		private void SetRules(int attackDifference, int aging)
		{
			Parameters.numAttackDifference.Value = attackDifference;
			Parameters.numAging.Value = aging;
		}

		private static FormShow Start()
		{
			// Replaces the shared instance, so any code that reaches FormShow.Value sees this
			// form; the caller's using disposes it.
			FormShow.Value = new FormShow();
			return FormShow.Value;
		}

		private static Life[] Dots()
		{
			// Only the first ActiveCount entries of List are live dots.
			return FormShow.List.Take(FormShow.ActiveCount).ToArray();
		}

		private static Bitmap Canvas(FormShow form)
		{
			// Returns the form's own bitmap rather than a copy, so it shows what has been drawn so
			// far.
			return (Bitmap)typeof(FormShow).GetField("fSystemBitmap", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
		}

		private static void Invoke(object target, string handler, EventArgs e = null)
		{
			// Handlers take (sender, e). Sender is passed as null and e defaults to
			// EventArgs.Empty, and the private instance method is found by name only.
			target.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(target, new object[] { null, e ?? EventArgs.Empty });
		}

		/// <summary>
		/// Once the form's modal file dialog is open on fFolder, types fileName into it and presses
		/// Open or Save; a message box that follows is handed to onMessage and closed.
		/// </summary>
		private static void AnswerFileDialog(FormShow form, string dialogField, string fileName, Action<Form> onMessage = null)
		{
			// Mono's dialog makes thumbnails of the pictures in the folder it shows on a thread that
			// deadlocks when the dialog closes or changes folder before it ends: the dialog stays in
			// one small folder and is answered after half a second.
			var fileDialog = (FileDialog)typeof(FormShow).GetField(dialogField, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
			fileDialog.InitialDirectory = fFolder;
			var timer = new System.Windows.Forms.Timer { Interval = 500 };
			timer.Tick += delegate
			{
				// No modal form exists until the handler opens its dialog, so the tick returns and
				// waits for the next one.
				Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(open => open.Modal);
				if (dialog == null)
				{
					return;
				}
				List<Control> controls = dialog.Controls.Cast<Control>().ToList();
				// A modal form with an Open or Save button is taken as the file dialog.
				Button button = controls.OfType<Button>().FirstOrDefault(b => b.Text == "Open" || b.Text == "Save");
				if (button != null)
				{
					// The topmost ComboBox is taken as the file name box.
					controls.Where(c => c.GetType() == typeof(ComboBox)).OrderBy(c => c.Top).First().Text = fileName;
					// When no message is expected the timer stops here; otherwise it keeps ticking
					// to catch the box that follows.
					if (onMessage == null)
					{
						timer.Dispose();
					}
					button.PerformClick();
					return;
				}
				// A modal form with neither button is taken as the message box shown after the
				// dialog.
				timer.Dispose();
				onMessage(dialog);
				dialog.Close();
			};
			timer.Start();
		}
	}
}
