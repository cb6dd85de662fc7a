/*
 * Tests Module1's staircase and random-number routines and runs Form1 end to end. The tests read
 * and write the records by the same offsets the form uses: direction at 0, response at 4, count at
 * 8, array pointers at 12 and 16, standard at 24, comparison at 32 and step at 40.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

public unsafe class ModuleTests
{
    [Fact]
    public void InitUpDownStoresStartAndArraysFromNew()
    {
        // InitUpDown must set the standard to 100 and the count to zero, and point both arrays at
        // blocks that hold at least 24 entries, which the loops write and read back.
        byte* fields = (byte*)Module1.InitUpDown((cmmn.UpDown*)Module1.@new(48u));
        Assert.Equal(100.0, *(double*)(fields + 24));
        Assert.Equal(0, *(int*)(fields + 8));
        for (int i = 0; i < 24; i++)
        {
            ((int*)*(int*)(fields + 12))[i] = i;
            ((double*)*(int*)(fields + 16))[i] = i + 0.5;
        }
        for (int i = 0; i < 24; i++)
        {
            Assert.Equal(i, ((int*)*(int*)(fields + 12))[i]);
            Assert.Equal(i + 0.5, ((double*)*(int*)(fields + 16))[i]);
        }
    }

    [Fact]
    public void StartBelowAndStartAboveSetComparisonStepAndDirection()
    {
        byte* fields = stackalloc byte[48];
        *(double*)(fields + 24) = 100.0;
        Module1.StartBelow((cmmn.UpDown*)fields);
        Assert.Equal(new[] { 50.0, 33, 0 }, new[] { *(double*)(fields + 32), *(int*)(fields + 40), *(int*)fields });
        Module1.StartAbove((cmmn.UpDown*)fields);
        Assert.Equal(new[] { 150.0, 33, 1 }, new[] { *(double*)(fields + 32), *(int*)(fields + 40), *(int*)fields });
    }

    /// <summary>
    /// A reversal happens when the response code equals the direction code. The comparison then
    /// moves by the old step, for example 50 - 33 = 17, and only afterwards does the step become 33
    /// * 2 / 3 = 22 while the direction flips.
    /// </summary>
    [Theory]
    // the same direction: the step stays
    [InlineData(0, 1, 50, 33, 83, 33, 0)]
    [InlineData(1, 0, 150, 33, 117, 33, 1)]
    // a reversal: the step shrinks to 2/3, not below 2
    [InlineData(0, 0, 50, 33, 17, 22, 1)]
    [InlineData(1, 1, 150, 33, 183, 22, 0)]
    [InlineData(1, 1, 40, 3, 43, 2, 0)]
    // the comparison never goes below 5
    [InlineData(0, 0, 8, 10, 5, 6, 1)]
    [InlineData(1, 0, 8, 10, 5, 10, 1)]
    public void PrepareFollowsTheStaircaseRule(int direction, int response, double comparison, int step,
        double nextComparison, int nextStep, int nextDirection)
    {
        byte* fields = stackalloc byte[48];
        *(int*)fields = direction;
        *(int*)(fields + 4) = response;
        *(double*)(fields + 32) = comparison;
        *(int*)(fields + 40) = step;
        Module1.Prepare((cmmn.UpDown*)fields);
        Assert.Equal(new[] { nextComparison, nextStep, nextDirection }, new[] { *(double*)(fields + 32), *(int*)(fields + 40), *(int*)fields });
    }

    [Fact]
    public void NextUniformIsWichmannHill()
    {
        // The seeds are the ints at index 2 to 4, which is byte offset 8, where Form1 seeds its
        // generator. The loop recomputes each draw from the three generators and takes the
        // fractional part of the summed ratios.
        int* seeds = stackalloc int[8];
        int x = seeds[2] = 1, y = seeds[3] = 2, z = seeds[4] = 3;
        for (int draw = 0; draw < 100; draw++)
        {
            x = x * 171 % 30269;
            y = y * 172 % 30307;
            z = z * 170 % 30323;
            double sum = x / 30269.0 + y / 30307.0 + z / 30323.0;
            Assert.Equal(sum - Math.Floor(sum), Module1.NextUniform((MyLib.WHrn*)seeds), 12);
        }
    }

    [Fact]
    public void NormalDrawsHaveTheMeanAndSpreadAsked()
    {
        int* seeds = stackalloc int[8];
        seeds[2] = seeds[3] = seeds[4] = 4711;
        double[] draws = new double[30000];
        fixed (double* draw = draws)
        {
            // Each pass takes one NextNormal draw, standardized from mean 100 and spread 15, plus
            // two pair draws taken as already standard. The 30000 values should therefore have a
            // mean near 0 and a root mean square near 1.
            for (int i = 0; i < draws.Length; i += 3)
            {
                draw[i] = (Module1.NextNormal((MyLib.NormalRN*)seeds, 100.0, 15.0) - 100.0) / 15.0;
                Module1.NextNormalPair((MyLib.NormalRN*)seeds, draw + i + 1, draw + i + 2);
            }
        }
        Assert.InRange(draws.Average(), -0.03, 0.03);
        Assert.InRange(Math.Sqrt(draws.Average(d => d * d)), 0.97, 1.03);
    }

    [Fact]
    public void Form1RunsTheThreeStaircasesAndSavesTheTrials()
    {
        using (Form form = new SimpleUpDown.Form1())
        {
            form.Show();
            Control[] bars = form.Controls.OfType<Panel>().ToArray();
            Button[] buttons = form.Controls.OfType<Button>().ToArray();
            for (int trial = 0; trial < 48; trial++)
            {
                // Answers as a perfect observer, clicking Longer whenever the comparison bar is
                // wider. Every saved answer is then predictable from its comparison, and each
                // staircase's next value must move down after Greater and up after Smaller.
                buttons[bars[1].Width > bars[0].Width ? 0 : 1].PerformClick();
            }
            Assert.False(buttons[0].Enabled);
        }
        string[][] lines = File.ReadAllLines("results.txt").Select(l => l.Split('\t')).ToArray();
        Assert.Equal(new[] { 16, 16, 16 }, lines.GroupBy(l => l[0]).Select(g => g.Count()));
        Assert.Equal("50", lines[0][2]);
        Assert.Equal("150", lines[16][2]);
        for (int i = 0; i < lines.Length; i++)
        {
            Assert.Equal(double.Parse(lines[i][2]) > 100 ? "Greater" : "Smaller", lines[i][3]);
            if (i > 0 && lines[i][0] == lines[i - 1][0])
            {
                Assert.Equal(lines[i - 1][3] == "Greater" ? -1 : 1, Math.Sign(double.Parse(lines[i][2]) - double.Parse(lines[i - 1][2])));
            }
        }
    }
}
