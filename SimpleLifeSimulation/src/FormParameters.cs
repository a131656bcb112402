/*
 * Holds the simulation settings in one lazily created window whose controls FormShow reads
 * directly, since they are internal. The Running box switches FormShow's timer1 on and off, and
 * Restart calls FormShow.Value.i_Initialize, so FormShow.Value must be set before either control
 * is used.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SimpleLifeSimulation
{
	/// <summary>
	/// The settings that FormShow reads at the start, on every tick and when an image is loaded.
	/// </summary>
	public class FormParameters : Form
	{
		private static FormParameters fValue = null;

		public static FormParameters Value
		{
			get
			{
				// Created on first access; later calls return the same window, so all readers see
				// one set of values.
				if (fValue == null)
				{
					fValue = new FormParameters();
				}
				return fValue;
			}
		}

		#region Fields

		private Label labelMinimumInitialDots;
		internal NumericUpDown numMinimumInitialDots;
		private Label labelAdditionalInitialDots;
		internal NumericUpDown numAdditionalInitialDots;
		private Label labelMinimumInitialTraits;
		internal NumericUpDown numMinimumInitialTraits;
		private Label labelMaximumInitialTraits;
		internal NumericUpDown numMaximumInitialTraits;
		private Label labelMaximumLives;
		internal NumericUpDown numMaximumLives;
		private Label labelAttackDifference;
		internal NumericUpDown numAttackDifference;
		private Label labelTendancyToEvolve;
		internal NumericUpDown numTendancyToEvolve;
		private Label labelTendancyToDecay;
		internal NumericUpDown numTendancyToDecay;
		private Label labelAging;
		internal NumericUpDown numAging;
		internal CheckBox checkEatEnemy;
		internal CheckBox checkMove;
		internal CheckBox checkImageCorrosion;
		internal CheckBox checkMustAgeToReproduce;
		internal CheckBox checkRunning;
		private Button buttonRestart;

		#endregion Fields

		#region Constructors

		public FormParameters()
		{
			InitializeComponent();
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// Keeps timer1 in step with the box after startup.
		/// </summary>
		private void checkRunning_CheckedChanged(object sender, EventArgs e)
		{
			FormShow.Value.timer1.Enabled = checkRunning.Checked;
		}

		private void buttonRestart_Click(object sender, EventArgs e)
		{
			FormShow.Value.i_Initialize();
		}

		/// <summary>
		/// Checked is set true before the CheckedChanged handler is attached, so building the form
		/// never touches FormShow's timer.
		/// </summary>
		private void InitializeComponent()
		{
			this.labelMinimumInitialDots = new Label();
			this.numMinimumInitialDots = new NumericUpDown();
			this.labelAdditionalInitialDots = new Label();
			this.numAdditionalInitialDots = new NumericUpDown();
			this.labelMinimumInitialTraits = new Label();
			this.numMinimumInitialTraits = new NumericUpDown();
			this.labelMaximumInitialTraits = new Label();
			this.numMaximumInitialTraits = new NumericUpDown();
			this.labelMaximumLives = new Label();
			this.numMaximumLives = new NumericUpDown();
			this.labelAttackDifference = new Label();
			this.numAttackDifference = new NumericUpDown();
			this.labelTendancyToEvolve = new Label();
			this.numTendancyToEvolve = new NumericUpDown();
			this.labelTendancyToDecay = new Label();
			this.numTendancyToDecay = new NumericUpDown();
			this.labelAging = new Label();
			this.numAging = new NumericUpDown();
			this.checkEatEnemy = new CheckBox();
			this.checkMove = new CheckBox();
			this.checkImageCorrosion = new CheckBox();
			this.checkMustAgeToReproduce = new CheckBox();
			this.checkRunning = new CheckBox();
			this.buttonRestart = new Button();
			this.SuspendLayout();
			// 
			// labelMinimumInitialDots
			// 
			this.labelMinimumInitialDots.AutoSize = true;
			this.labelMinimumInitialDots.Location = new Point(12, 16);
			this.labelMinimumInitialDots.Name = "labelMinimumInitialDots";
			this.labelMinimumInitialDots.Text = "Initial dots";
			// 
			// numMinimumInitialDots
			// 
			this.numMinimumInitialDots.Location = new Point(150, 14);
			this.numMinimumInitialDots.Maximum = 10000;
			this.numMinimumInitialDots.Name = "numMinimumInitialDots";
			this.numMinimumInitialDots.Size = new Size(100, 20);
			this.numMinimumInitialDots.Value = 100;
			// 
			// labelAdditionalInitialDots
			// 
			this.labelAdditionalInitialDots.AutoSize = true;
			this.labelAdditionalInitialDots.Location = new Point(12, 42);
			this.labelAdditionalInitialDots.Name = "labelAdditionalInitialDots";
			this.labelAdditionalInitialDots.Text = "Additional random dots";
			// 
			// numAdditionalInitialDots
			// 
			this.numAdditionalInitialDots.Location = new Point(150, 40);
			this.numAdditionalInitialDots.Maximum = 10000;
			this.numAdditionalInitialDots.Name = "numAdditionalInitialDots";
			this.numAdditionalInitialDots.Size = new Size(100, 20);
			this.numAdditionalInitialDots.Value = 100;
			// 
			// labelMinimumInitialTraits
			// 
			this.labelMinimumInitialTraits.AutoSize = true;
			this.labelMinimumInitialTraits.Location = new Point(12, 68);
			this.labelMinimumInitialTraits.Name = "labelMinimumInitialTraits";
			this.labelMinimumInitialTraits.Text = "Minimum initial traits";
			// 
			// numMinimumInitialTraits
			// 
			this.numMinimumInitialTraits.Location = new Point(150, 66);
			this.numMinimumInitialTraits.Maximum = 255;
			this.numMinimumInitialTraits.Name = "numMinimumInitialTraits";
			this.numMinimumInitialTraits.Size = new Size(100, 20);
			this.numMinimumInitialTraits.Value = 50;
			// 
			// labelMaximumInitialTraits
			// 
			this.labelMaximumInitialTraits.AutoSize = true;
			this.labelMaximumInitialTraits.Location = new Point(12, 94);
			this.labelMaximumInitialTraits.Name = "labelMaximumInitialTraits";
			this.labelMaximumInitialTraits.Text = "Maximum initial traits";
			// 
			// numMaximumInitialTraits
			// 
			this.numMaximumInitialTraits.Location = new Point(150, 92);
			this.numMaximumInitialTraits.Maximum = 255;
			this.numMaximumInitialTraits.Name = "numMaximumInitialTraits";
			this.numMaximumInitialTraits.Size = new Size(100, 20);
			this.numMaximumInitialTraits.Value = 100;
			// 
			// labelMaximumLives
			// 
			this.labelMaximumLives.AutoSize = true;
			this.labelMaximumLives.Location = new Point(12, 120);
			this.labelMaximumLives.Name = "labelMaximumLives";
			this.labelMaximumLives.Text = "Maximum lives";
			// 
			// numMaximumLives
			// 
			this.numMaximumLives.Location = new Point(150, 118);
			this.numMaximumLives.Maximum = 480000;
			this.numMaximumLives.Name = "numMaximumLives";
			this.numMaximumLives.Size = new Size(100, 20);
			this.numMaximumLives.Value = 100000;
			// 
			// labelAttackDifference
			// 
			this.labelAttackDifference.AutoSize = true;
			this.labelAttackDifference.Location = new Point(12, 146);
			this.labelAttackDifference.Name = "labelAttackDifference";
			this.labelAttackDifference.Text = "Attack difference";
			// 
			// numAttackDifference
			// 
			this.numAttackDifference.Location = new Point(150, 144);
			this.numAttackDifference.Maximum = 765;
			this.numAttackDifference.Name = "numAttackDifference";
			this.numAttackDifference.Size = new Size(100, 20);
			this.numAttackDifference.Value = 30;
			// 
			// labelTendancyToEvolve
			// 
			this.labelTendancyToEvolve.AutoSize = true;
			this.labelTendancyToEvolve.Location = new Point(12, 172);
			this.labelTendancyToEvolve.Name = "labelTendancyToEvolve";
			this.labelTendancyToEvolve.Text = "Tendency to evolve";
			// 
			// numTendancyToEvolve
			// 
			this.numTendancyToEvolve.Location = new Point(150, 170);
			this.numTendancyToEvolve.Maximum = 20;
			this.numTendancyToEvolve.Name = "numTendancyToEvolve";
			this.numTendancyToEvolve.Size = new Size(100, 20);
			this.numTendancyToEvolve.Value = 2;
			// 
			// labelTendancyToDecay
			// 
			this.labelTendancyToDecay.AutoSize = true;
			this.labelTendancyToDecay.Location = new Point(12, 198);
			this.labelTendancyToDecay.Name = "labelTendancyToDecay";
			this.labelTendancyToDecay.Text = "Tendency to decay";
			// 
			// numTendancyToDecay
			// 
			this.numTendancyToDecay.Location = new Point(150, 196);
			this.numTendancyToDecay.Maximum = 20;
			this.numTendancyToDecay.Name = "numTendancyToDecay";
			this.numTendancyToDecay.Size = new Size(100, 20);
			this.numTendancyToDecay.Value = 2;
			// 
			// labelAging
			// 
			this.labelAging.AutoSize = true;
			this.labelAging.Location = new Point(12, 224);
			this.labelAging.Name = "labelAging";
			this.labelAging.Text = "Aging";
			// 
			// numAging
			// 
			this.numAging.Location = new Point(150, 222);
			this.numAging.Maximum = 50;
			this.numAging.Name = "numAging";
			this.numAging.Size = new Size(100, 20);
			this.numAging.Value = 5;
			// 
			// checkEatEnemy
			// 
			this.checkEatEnemy.AutoSize = true;
			this.checkEatEnemy.Location = new Point(12, 252);
			this.checkEatEnemy.Name = "checkEatEnemy";
			this.checkEatEnemy.Text = "Eat enemy";
			// 
			// checkMove
			// 
			this.checkMove.AutoSize = true;
			this.checkMove.Location = new Point(12, 275);
			this.checkMove.Name = "checkMove";
			this.checkMove.Text = "Move";
			// 
			// checkImageCorrosion
			// 
			this.checkImageCorrosion.AutoSize = true;
			this.checkImageCorrosion.Location = new Point(12, 298);
			this.checkImageCorrosion.Name = "checkImageCorrosion";
			this.checkImageCorrosion.Text = "Image corrosion";
			// 
			// checkMustAgeToReproduce
			// 
			this.checkMustAgeToReproduce.AutoSize = true;
			this.checkMustAgeToReproduce.Location = new Point(12, 321);
			this.checkMustAgeToReproduce.Name = "checkMustAgeToReproduce";
			this.checkMustAgeToReproduce.Text = "Must age to reproduce";
			// 
			// checkRunning
			// 
			this.checkRunning.AutoSize = true;
			this.checkRunning.Checked = true;
			this.checkRunning.Location = new Point(12, 358);
			this.checkRunning.Name = "checkRunning";
			this.checkRunning.Text = "Running";
			this.checkRunning.CheckedChanged += new System.EventHandler(this.checkRunning_CheckedChanged);
			// 
			// buttonRestart
			// 
			this.buttonRestart.Location = new Point(150, 354);
			this.buttonRestart.Name = "buttonRestart";
			this.buttonRestart.Size = new Size(100, 23);
			this.buttonRestart.Text = "Restart";
			this.buttonRestart.Click += new System.EventHandler(this.buttonRestart_Click);
			// 
			// FormParameters
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(262, 389);
			this.Controls.Add(this.labelMinimumInitialDots);
			this.Controls.Add(this.numMinimumInitialDots);
			this.Controls.Add(this.labelAdditionalInitialDots);
			this.Controls.Add(this.numAdditionalInitialDots);
			this.Controls.Add(this.labelMinimumInitialTraits);
			this.Controls.Add(this.numMinimumInitialTraits);
			this.Controls.Add(this.labelMaximumInitialTraits);
			this.Controls.Add(this.numMaximumInitialTraits);
			this.Controls.Add(this.labelMaximumLives);
			this.Controls.Add(this.numMaximumLives);
			this.Controls.Add(this.labelAttackDifference);
			this.Controls.Add(this.numAttackDifference);
			this.Controls.Add(this.labelTendancyToEvolve);
			this.Controls.Add(this.numTendancyToEvolve);
			this.Controls.Add(this.labelTendancyToDecay);
			this.Controls.Add(this.numTendancyToDecay);
			this.Controls.Add(this.labelAging);
			this.Controls.Add(this.numAging);
			this.Controls.Add(this.checkEatEnemy);
			this.Controls.Add(this.checkMove);
			this.Controls.Add(this.checkImageCorrosion);
			this.Controls.Add(this.checkMustAgeToReproduce);
			this.Controls.Add(this.checkRunning);
			this.Controls.Add(this.buttonRestart);
			this.FormBorderStyle = FormBorderStyle.FixedSingle;
			this.Location = new Point(840, 20);
			this.MaximizeBox = false;
			this.Name = "FormParameters";
			this.StartPosition = FormStartPosition.Manual;
			this.Text = "Parameters";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion Methods
	}
}
