/*
 * Runs an adaptive bar-length discrimination task with three interleaved staircases. Each trial
 * shows a standard bar and a comparison bar. The Longer or Shorter click is appended to the
 * current staircase's record, and Prepare then moves that staircase's comparison. After the last
 * trial, every recorded comparison and answer is written to results.txt. The staircase records are
 * unmanaged blocks read by byte offset and held in Module1's static fields, so the constructor
 * must build them and the trial order before ShowTrial reads them.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using static Module1;

namespace SimpleUpDown
{
    public unsafe class Form1 : Form
    {
        private readonly Label trialLabel = new Label { Left = 20, Top = 10, Width = 560 };
        private readonly Panel standardBar = new Panel { Left = 20, Top = 40, Height = 20, BackColor = Color.Black };
        private readonly Panel comparisonBar = new Panel { Left = 20, Top = 70, Height = 20, BackColor = Color.Black };
        private readonly Button longerButton = new Button { Text = "Longer", Left = 20, Top = 110 };
        private readonly Button shorterButton = new Button { Text = "Shorter", Left = 110, Top = 110 };

        public Form1()
        {
            Text = "SimpleUpDown";
            ClientSize = new Size(600, 150);
            Controls.AddRange(new Control[] { trialLabel, standardBar, comparisonBar, longerButton, shorterButton });
            longerButton.Click += (sender, e) => Answer(cmmn.ResType.Greater);
            shorterButton.Click += (sender, e) => Answer(cmmn.ResType.Smaller);

            firstStaircase = InitUpDown((cmmn.UpDown*)@new(48u));
            secondStaircase = InitUpDown((cmmn.UpDown*)@new(48u));
            thirdStaircase = InitUpDown((cmmn.UpDown*)@new(48u));
            // StartBelow sets comparison 50 moving up and StartAbove sets 150 moving down, both
            // with step 33. Two staircases approach the standard of 100 from below and one from
            // above.
            StartBelow(firstStaircase);
            StartAbove(secondStaircase);
            StartBelow(thirdStaircase);

            fixed (MyLib.WHrn* generator = &uniformGenerator)
            {
                // Fills the three ints at byte offset 8 of the generator with values from 1 to
                // 30000, each below its modulus and never zero. A different divisor for each keeps
                // them apart.
                for (int seed = 0; seed < 3; seed++)
                {
                    ((int*)((byte*)generator + 8))[seed] = (Environment.TickCount & int.MaxValue) / (seed + 1) % 30000 + 1;
                }
                staircaseOrder = (int*)@new((uint)(trialLimit * sizeof(int)));
                // This is an inside-out shuffle: each trial puts trial % staircaseCount at a
                // random index from 0 to trial and moves the old value there to the end. Every
                // staircase then gets an equal share when trialLimit is a multiple of
                // staircaseCount; for example, 48 trials give 16 each.
                for (int trial = 0; trial < trialLimit; trial++)
                {
                    int other = (int)(NextUniform(generator) * (trial + 1));
                    staircaseOrder[trial] = staircaseOrder[other];
                    staircaseOrder[other] = trial % staircaseCount;
                }
            }
            currentTrial = 0;
            ShowTrial();
        }

        private static byte* Staircase(int number)
        {
            return (byte*)(number == 0 ? firstStaircase : number == 1 ? secondStaircase : thirdStaircase);
        }

        private void ShowTrial()
        {
            byte* fields = Staircase(staircaseOrder[currentTrial]);
            standardBar.Width = (int)*(double*)(fields + 24);
            comparisonBar.Width = (int)*(double*)(fields + 32);
            trialLabel.Text = "Trial " + (currentTrial + 1) + " of " + trialLimit;
        }

        private void Answer(cmmn.ResType response)
        {
            byte* fields = Staircase(staircaseOrder[currentTrial]);
            // The response is written to offset 4 before Prepare reads it. The shown comparison is
            // appended before Prepare replaces it, so each record pairs a value with its answer.
            int recorded = *(int*)(fields + 8);
            *(int*)(fields + 4) = (int)response;
            ((cmmn.ResType*)*(int*)(fields + 12))[recorded] = response;
            ((double*)*(int*)(fields + 16))[recorded] = *(double*)(fields + 32);
            *(int*)(fields + 8) = recorded + 1;
            Prepare((cmmn.UpDown*)fields);

            if (++currentTrial < trialLimit)
            {
                ShowTrial();
                return;
            }
            longerButton.Enabled = shorterButton.Enabled = false;
            using (StreamWriter writer = new StreamWriter("results.txt"))
            {
                for (int number = 0; number < staircaseCount; number++)
                {
                    fields = Staircase(number);
                    for (int trial = 0; trial < *(int*)(fields + 8); trial++)
                    {
                        writer.WriteLine("{0}\t{1}\t{2}\t{3}", number + 1, trial + 1,
                            ((double*)*(int*)(fields + 16))[trial], ((cmmn.ResType*)*(int*)(fields + 12))[trial]);
                    }
                }
            }
            trialLabel.Text = "Trials saved to " + Path.GetFullPath("results.txt");
        }
    }
}
