/*
 * Runs a pixel-grid life simulation on a fixed 800x600 canvas, where each pixel holds at most one
 * Life and its Strength, Speed and Resistence are drawn as red, green and blue. Each timer tick
 * copies the settings from FormParameters.Value, moves every active life (it may breed into an
 * empty neighbour or attack an occupied one), applies random aging damage, drops dead lives, then
 * redraws. Lives are tracked both in List (its first ActiveCount slots) and in PixelMatrix by
 * position, and the code that adds, moves or removes a life updates both. Holding the left mouse
 * button erases lives near the cursor, and the context menu loads an image as a new population or
 * saves the canvas as JPEG.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Pfz.Drawing;
using WpfSimpleLifeSimulation;

namespace SimpleLifeSimulation
{
	public class FormShow : Form
	{
		/// <summary>
		/// These constants hide the inherited Form.Width and Form.Height, so an unqualified Width
		/// or Height in this class means the canvas size, not the window size.
		/// </summary>
		public const int
			Width = 800,
			Height = 600;

		public static FormShow Value = null;

		#region Fields

		Bitmap
			fSystemBitmap = null;
		internal static ManagedBitmap<Life>
			PixelMatrix = null;
		/// <summary>
		/// Only slots below ActiveCount hold lives; p_RemoveSome compacts the array after nulling
		/// dead entries.
		/// </summary>
		internal static Life[]
			List = null;
		internal static int
			ActiveCount = 0;
		/// <summary>
		/// Refreshed from FormParameters at the start of every tick, so one tick runs with one
		/// consistent set of settings.
		/// </summary>
		int
			fMaxCount = 0,
			fAttackDifference = 0,
			fEvolveTendancy = 0,
			fDecayTendancy = 0,
			fTendancyRandom = 0,
			fAging = 0;
		bool
			fEatEnemy = false,
			fMove = false,
			fImageCorrosion = false,
			fMustAgeToReproduce = false,
			fIsDown = false;
		int fX, fY;
		internal static Random fRandom = new Random();
		private System.ComponentModel.IContainer components;
		internal System.Windows.Forms.Timer timer1;
		private ContextMenuStrip contextMenuStrip;
		private ToolStripMenuItem loadImageToolStripMenuItem;
		private OpenFileDialog openFileDialog;
		private SaveFileDialog saveFileDialog;
		private ToolStripMenuItem saveImageToolStripMenuItem;

		#endregion Fields

		#region Constructors

		public FormShow()
		{
			GC.KeepAlive(FormParameters.Value);
			// Idle priority lets the nonstop simulation give way to other processes for CPU time.
			System.Diagnostics.Process.GetCurrentProcess().PriorityClass = System.Diagnostics.ProcessPriorityClass.Idle;
			InitializeComponent();

			fSystemBitmap = new Bitmap(Width, Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
			PixelMatrix = new ManagedBitmap<Life>(Width, Height);
			// The list can hold one dot per pixel; ActiveCount must never exceed it.
			List = new Life[Width * Height];

			i_Initialize();
			p_Render();
		}

		#endregion Constructors

		#region Methods

		internal void i_Initialize()
		{
			Life[] pixelArray = PixelMatrix.PixelArray;
			for (int i = 0, iCount = pixelArray.Length; i < iCount; i++)
			{
				pixelArray[i] = null;
			}

			FormParameters value = FormParameters.Value;
			int minInitialLives = (int)value.numMinimumInitialDots.Value;
			int additionalLives = (int)value.numAdditionalInitialDots.Value;
			// Random.Next(n) returns 0..n-1, so with a minimum of 100 and 50 additional the count
			// is 100..149; 0 additional adds nothing.
			ActiveCount = minInitialLives + fRandom.Next(additionalLives);
			int minimumTraits = (int)value.numMinimumInitialTraits.Value;
			int maximumTraits = (int)value.numMaximumInitialTraits.Value;
			if (maximumTraits < minimumTraits)
			{
				maximumTraits = minimumTraits;
			}
			// Traits fall in [minimum, maximum): with 10 and 20 each trait is 10..19, and equal
			// bounds give exactly the minimum.
			int possibleTraits = maximumTraits - minimumTraits;

			for (int j = 0; j < ActiveCount; j++)
			{
				Life l = new Life();
				l.Strength = minimumTraits;
				l.Speed = minimumTraits;
				l.Resistence = minimumTraits;
				if (possibleTraits > 0)
				{
					l.Strength += fRandom.Next(possibleTraits);
					l.Speed += fRandom.Next(possibleTraits);
					l.Resistence += fRandom.Next(possibleTraits);
				}
				l.Health = l.Resistence;

				int x, y;
				// Retries random cells until it finds an empty one, so no two lives share a pixel.
				do
				{
					x = fRandom.Next(Width);
					y = fRandom.Next(Height);
				}
				while (PixelMatrix[x, y] != null);
				l.X = x;
				l.Y = y;
				List[j] = l;
				PixelMatrix[x,y] = l;
			}
		}

		private void p_Render()
		{
			PixelMatrix.CopyToRgb24(fSystemBitmap, (life) => 
				life == null ?
				new Rgb24() :
				new Rgb24((byte) life.Strength, (byte) life.Speed, (byte) life.Resistence));
		}

		/// <summary>
		/// Left empty because OnPaint covers the whole client area with the bitmap, so erasing the
		/// background first would only cause flicker.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			e.Graphics.DrawImage(fSystemBitmap, this.ClientRectangle);
		}

		private void p_Move(Life life)
		{
			int minimumAge = 0;
			if (fMustAgeToReproduce)
			{
				// The age needed to breed grows with total traits: 100+100+100 gives 300/50+5 = 11
				// ticks.
				minimumAge = (life.Strength + life.Speed + life.Resistence) / 50 + 5;
			}
			if (life.Age < minimumAge)
			{
				life.Age++;
			}
			int difX = 1;
			if (!fImageCorrosion)
			{
				// Faster lives reach farther: Speed 60 gives difX 3, so each axis moves by -3..+3
				// before clamping to the canvas edge.
				difX = life.Speed / 30 + 1;
			}
			int x = Math.Max(0, Math.Min(FormShow.Width - 1, life.X + fRandom.Next((difX * 2 + 1)) - difX));
			int y;
			if (fImageCorrosion)
			{
				// In corrosion mode lives step at most one column sideways and only down, by 0..4
				// rows.
				y = Math.Max(0, Math.Min(FormShow.Height - 1, life.Y + fRandom.Next(5)));
			}
			else
			{
				y = Math.Max(0, Math.Min(FormShow.Height - 1, life.Y + fRandom.Next((difX * 2 + 1)) - difX));
			}

			// Also happens at an edge, where clamping can bring the target back onto the life's
			// own cell.
			if (x == life.X && y == life.Y)
			{
				return;
			}

			Life otherLife = PixelMatrix[x, y];
			if (otherLife == null)
			{
				if (life.Age < minimumAge)
				{
					return;
				}
				if (ActiveCount >= fMaxCount)
				{
					if (!fMove)
					{
						return;
					}
					PixelMatrix[life.X, life.Y] = null;
					PixelMatrix[x, y] = life;
					life.X = x;
					life.Y = y;
					return;
				}
				otherLife = new Life();
				// The child goes at the end of List; the tick loop fixed its start index before
				// moving anything, so the child first moves on the next tick.
				List[ActiveCount] = otherLife;
				ActiveCount++;
				p_Reproduce(life, otherLife);
				otherLife.X = x;
				otherLife.Y = y;
				PixelMatrix[x, y] = otherLife;
				return;
			}

			if (fImageCorrosion)
			{
				return;
			}
			int dif = life.CompareTo(otherLife);
			if (dif < fAttackDifference)
			{
				return;
			}

			// Only Random.Next is halved: Strength 100 with a roll of 60 against Resistence 120
			// gives 100+30-120 = 10.
			int power = life.Strength + fRandom.Next(life.Strength) / 2
				- otherLife.Resistence;
			if (power <= 0)
			{
				return;
			}

			otherLife.Health -= power;
			// The target dies only once its Health falls below zero.
			if (otherLife.Health >= 0)
			{
				return;
			}

			if (fEatEnemy)
			{
				life.Health += power;
				if (otherLife.Strength > life.Strength)
				{
					life.Strength = otherLife.Strength;
				}
				if (otherLife.Speed > life.Speed)
				{
					life.Speed = otherLife.Speed;
				}
				if (otherLife.Resistence > life.Resistence)
				{
					life.Resistence = otherLife.Resistence;
				}
			}

			if (life.Age >= minimumAge)
			{
				// The defeated life object is reused as the child, keeping its List slot and cell,
				// so its X and Y are left as they were.
				p_Reproduce(life, otherLife);
			}
		}

		private void p_Reproduce(Life life, Life otherLife)
		{
			// The parent pays 5 age points, never going below zero, so it must wait again before
			// breeding.
			if (life.Age > 5)
			{
				life.Age -= 5;
			}
			else
			{
				life.Age = 0;
			}
			otherLife.Age = 0;
			// Each trait shifts by -decay..+evolve and is clamped to 0..255: with evolve 3 and
			// decay 2, Next(6) gives 0..5, minus 2 makes -2..+3.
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

		private void timer1_Tick(object sender, EventArgs e)
		{
			FormParameters value = FormParameters.Value;
			fMaxCount = (int) value.numMaximumLives.Value;
			fAttackDifference = (int) value.numAttackDifference.Value;
			fEvolveTendancy = (int) value.numTendancyToEvolve.Value;
			fDecayTendancy = (int) value.numTendancyToDecay.Value;
			// The +1 makes the top of the range reachable and keeps Next's bound positive when
			// both settings are 0.
			fTendancyRandom = fEvolveTendancy + fDecayTendancy + 1;
			fAging = (int) value.numAging.Value;
			fEatEnemy = value.checkEatEnemy.Checked;
			fMove = value.checkMove.Checked;
			fImageCorrosion = value.checkImageCorrosion.Checked;
			fMustAgeToReproduce = value.checkMustAgeToReproduce.Checked;

			for (int i = ActiveCount - 1; i >= 0; i--)
			{
				Life l = List[i];
				p_Move(l);
			}

			for (int i = ActiveCount - 1; i >= 0; i--)
			{
				Life l = List[i];
				if (!fImageCorrosion || l.Y > 0)
				{
					// Damage is Next(fAging+1) scaled by (255 - Next(Resistence))/255: a roll of 8
					// with a resistance roll of 55 gives 8*200/255 = 6, so higher Resistence tends
					// to reduce it. In corrosion mode, lives in the top row are skipped.
					l.Health -= (fRandom.Next(fAging + 1)) * (255 - (fRandom.Next(l.Resistence))) / 255;
				}
			}

			// Dead lives are removed before rendering so they are never drawn.
			p_RemoveSome();
			p_Render();
			this.Invalidate();
		}

		private void Form1_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button == System.Windows.Forms.MouseButtons.Left)
			{
				fIsDown = true;
				fX = e.X;
				fY = e.Y;
				// When the simulation is paused, erasing is applied and shown right away rather
				// than waiting for a tick.
				if (!timer1.Enabled)
				{
					p_RemoveSome();
					p_Render();
					this.Invalidate();
				}
			}
		}

		private void Form1_MouseMove(object sender, MouseEventArgs e)
		{
			if (fIsDown)
			{
				fX = e.X;
				fY = e.Y;
				if (!timer1.Enabled)
				{
					p_RemoveSome();
					p_Render();
					this.Invalidate();
				}
			}
		}

		private void Form1_MouseUp(object sender, MouseEventArgs e)
		{
			if (e.Button == System.Windows.Forms.MouseButtons.Left)
			{
				fIsDown = false;
			}
		}

		/// <summary>
		/// The first pass nulls lives with negative Health, or within 50 pixels of the cursor while
		/// the button is held, and clears their cells. The second pass shifts survivors down in
		/// order: [A, null, B] becomes [A, B] and ActiveCount drops from 3 to 2.
		/// </summary>
		private void p_RemoveSome()
		{
			for (int i = 0; i < ActiveCount; i++)
			{
				Life life = List[i];
				bool remove = life.Health < 0;
				if (!remove && fIsDown)
				{
					int difX = life.X - fX;
					int difY = life.Y - fY;
					double d = Math.Sqrt(difX * difX + difY * difY);
					remove = d < 50D;
				}
				if (remove)
				{
					List[i] = null;
					PixelMatrix[life.X, life.Y] = null;
				}
			}
			int removed = 0;
			for (int i = 0; i < ActiveCount; i++)
			{
				Life life = List[i];
				if (life == null)
				{
					removed++;
				}
				else
				{
					List[i-removed] = List[i];
				}
			}
			ActiveCount -= removed;
		}

		private void Form1_Load(object sender, EventArgs e)
		{
			FormParameters.Value.Visible = true;
			// Matching the client size to the canvas keeps mouse coordinates equal to grid cells
			// and the drawn image unscaled.
			ClientSize = new System.Drawing.Size(Width, Height);
		}

		private void loadImageToolStripMenuItem_Click(object sender, EventArgs e)
		{
			bool oldEnabled = timer1.Enabled;
			timer1.Enabled = false;
			try
			{
				if (openFileDialog.ShowDialog() != DialogResult.OK)
				{
					return;
				}
				Bitmap b = null;
				try
				{
					// Read through memory, because a picture kept from Image.FromFile holds its file
					// locked for as long as it is the canvas.
					b = (Bitmap) Image.FromStream(new System.IO.MemoryStream(System.IO.File.ReadAllBytes(openFileDialog.FileName)));
					// A 24bpp image of canvas size is swapped in as the canvas, and the old canvas
					// is disposed in the finally block. Any other image is drawn onto the existing
					// canvas over black.
					if (b.PixelFormat == System.Drawing.Imaging.PixelFormat.Format24bppRgb
						&& b.Width == this.fSystemBitmap.Width && b.Height == this.fSystemBitmap.Height)
					{
						Bitmap swap = b;
						b = this.fSystemBitmap;
						this.fSystemBitmap = swap;
					}
					else
					{
						using (Graphics g = Graphics.FromImage(this.fSystemBitmap))
						{
							g.Clear(Color.Black);
							g.DrawImage(b, 0, 0, b.Width, b.Height);
						}
					}
				}
				catch(Exception ex)
				{
					MessageBox.Show(ex.Message, ex.GetType().FullName);
					return;
				}
				finally
				{
					if (b != null)
					{
						b.Dispose();
					}
				}
				// Read here because the paused timer has not refreshed this flag.
				fImageCorrosion = FormParameters.Value.checkImageCorrosion.Checked;
				ActiveCount = 0;
				PixelMatrix.CopyFromRgb24(fSystemBitmap, (point, rgb) =>
				          {
				          	// Black pixels stay empty; every other pixel becomes a Life appended
				          	// to List with its red, green and blue as traits.
				          	if (rgb.Red == 0 && rgb.Green == 0 && rgb.Blue == 0)
				          	{
				          		return null;
				          	}
				          	Life l = new Life();
				          	List[ActiveCount] = l;
				          	ActiveCount++;
				          	l.Strength = rgb.Red;
				          	l.Speed = rgb.Green;
				          	l.Resistence = rgb.Blue;
				          	if (fImageCorrosion)
				          	{
				          		l.Health = rgb.Red + rgb.Green + rgb.Blue;
				          	}
				          	else
				          	{
				          		l.Health = rgb.Blue;
				          	}
				          	l.X = point.X;
				          	l.Y = point.Y;
				          	return l;
				          });
			}
			finally
			{
				if (oldEnabled)
				{
					timer1.Enabled = true;
				}
				else
				{
					// A paused simulation still gets the loaded picture repainted; a running one
					// redraws on its next tick.
					this.Invalidate();
				}
			}
		}

		private void saveImageToolStripMenuItem_Click(object sender, EventArgs e)
		{
			bool oldEnabled = timer1.Enabled;
			// ShowDialog keeps processing messages, so the timer is stopped to freeze the canvas
			// while the dialog is open.
			timer1.Enabled = false;
			try
			{
				if (saveFileDialog.ShowDialog() != DialogResult.OK)
				{
					return;
				}
				this.fSystemBitmap.Save(saveFileDialog.FileName, System.Drawing.Imaging.ImageFormat.Jpeg);
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, ex.GetType().FullName);
			}
			finally
			{
				timer1.Enabled = oldEnabled;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.contextMenuStrip = new ContextMenuStrip(this.components);
			this.loadImageToolStripMenuItem = new ToolStripMenuItem();
			this.openFileDialog = new OpenFileDialog();
			this.saveFileDialog = new SaveFileDialog();
			this.saveImageToolStripMenuItem = new ToolStripMenuItem();
			this.contextMenuStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// timer1
			// 
			this.timer1.Enabled = true;
			this.timer1.Interval = 13;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// contextMenuStrip
			// 
			this.contextMenuStrip.Items.AddRange(new ToolStripItem[] {
            this.loadImageToolStripMenuItem,
	        this.saveImageToolStripMenuItem});
			this.contextMenuStrip.Name = "contextMenuStrip";
			this.contextMenuStrip.Size = new System.Drawing.Size(141, 48);
			// 
			// loadImageToolStripMenuItem
			// 
			this.loadImageToolStripMenuItem.Name = "loadImageToolStripMenuItem";
			this.loadImageToolStripMenuItem.Size = new System.Drawing.Size(139, 22);
			this.loadImageToolStripMenuItem.Text = "Load image";
			this.loadImageToolStripMenuItem.Click += new System.EventHandler(this.loadImageToolStripMenuItem_Click);
			// 
			// saveFileDialog
			// 
			this.saveFileDialog.FileName = "*.jpg";
			this.saveFileDialog.Filter = "Jpeg|*.jpg";
			// 
			// saveImageToolStripMenuItem
			// 
			this.saveImageToolStripMenuItem.Name = "saveImageToolStripMenuItem";
			this.saveImageToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
			this.saveImageToolStripMenuItem.Text = "Save image";
			this.saveImageToolStripMenuItem.Click += new System.EventHandler(this.saveImageToolStripMenuItem_Click);
			// 
			// FormShow
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(292, 266);
			this.ContextMenuStrip = contextMenuStrip;
			this.FormBorderStyle = FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "Form1";
			this.Text = "Simple life simulation";
			this.Load += new System.EventHandler(this.Form1_Load);
			this.MouseUp += new MouseEventHandler(Form1_MouseUp);
			this.MouseDown += new MouseEventHandler(Form1_MouseDown);
			this.MouseMove += new MouseEventHandler(Form1_MouseMove);
			this.contextMenuStrip.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion Methods
	}
}
