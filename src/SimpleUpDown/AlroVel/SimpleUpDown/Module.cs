#define DEBUG

using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows.Forms;

[assembly: AssemblyVersion("1.0.3769.32089")]

internal class Module1
{
    internal static MyLib.WHrn uniformGenerator;

    internal unsafe static cmmn.UpDown* firstStaircase;

    internal static int currentTrial;

    internal unsafe static int* staircaseOrder;

    internal static int secondCounter;

    internal static int thirdCounter;

    internal static int fourthCounter;

    internal static int fifthCounter;

    internal unsafe static cmmn.UpDown* secondStaircase;

    internal unsafe static cmmn.UpDown* thirdStaircase;

    internal static int trialLimit = 48;

    internal static int blockLength = 8;

    internal static int staircaseCount = 3;

    internal static int sixthCounter;

    [DllImport("MSVCR90.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "??2@YAPAXI@Z", SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    public unsafe static extern void* @new(uint size);

    /// <summary>
    /// Buffer addresses are stored in 32-bit int fields, so this only works in a 32-bit process.
    /// </summary>
    internal unsafe static cmmn.UpDown* InitUpDown(cmmn.UpDown* upDown)
    {
        byte* fields = (byte*)upDown;
        *(int*)(fields + 8) = 0;
        *(double*)(fields + 24) = 100.0;
        cmmn.ResType* results = (cmmn.ResType*)@new(96u);
        *(int*)(fields + 12) = (int)results;
        // 192 bytes holds 24 doubles.
        double* values = (double*)@new(192u);
        *(int*)(fields + 16) = (int)values;
        return upDown;
    }

    /// <summary>
    /// With the default start of 100, the comparison becomes 50 and the step is (int)(50 * 0.67) =
    /// 33.
    /// </summary>
    internal unsafe static void StartBelow(cmmn.UpDown* upDown)
    {
        byte* fields = (byte*)upDown;
        double start = *(double*)(fields + 24);
        *(double*)(fields + 32) = start / 2.0;
        *(int*)(fields + 40) = (int)((start - *(double*)(fields + 32)) * 0.67);
        *(int*)upDown = 0;
    }

    /// <summary>
    /// With a start of 100, the comparison becomes 150 and the step is 33.
    /// </summary>
    internal unsafe static void StartAbove(cmmn.UpDown* upDown)
    {
        byte* fields = (byte*)upDown;
        double start = *(double*)(fields + 24);
        *(double*)(fields + 32) = start * 1.5;
        *(int*)(fields + 40) = (int)((*(double*)(fields + 32) - start) * 0.67);
        *(int*)upDown = 1;
    }

    /// <summary>
    /// One staircase update: a response of 0 lowers the comparison, any other value raises it, and
    /// the step shrinks only on a reversal of direction.
    /// </summary>
    internal unsafe static void Prepare(cmmn.UpDown* upDown)
    {
        byte* fields = (byte*)upDown;
        int* direction = (int*)upDown;
        int* response = (int*)(fields + 4);
        double* comparison = (double*)(fields + 32);
        int* step = (int*)(fields + 40);

        int startStep = *step;
        double startComparison = *comparison;
        Debug.WriteLine("At the start, cmp_st = " + startComparison + "  with step = " + startStep);

        if (*direction == 0)
        {
            if (*response == 0)
            {
                *comparison = *comparison - *step;
                // The comparison never drops below 5.
                if (*comparison < 5.0)
                {
                    *comparison = 5.0;
                }
                *direction = 1;
                // Step shrinks by integer 2/3 with a floor of 2, e.g. 33, 22, 14, 9, 6, 4, 2.
                if (*step * 2 / 3 > 2)
                {
                    *step = *step * 2 / 3;
                }
                else
                {
                    *step = 2;
                }
            }
            else
            {
                *comparison = *comparison + *step;
                *direction = 0;
            }
        }
        else if (*response == 0)
        {
            *comparison = *comparison - *step;
            if (*comparison < 5.0)
            {
                *comparison = 5.0;
            }
            *direction = 1;
        }
        else
        {
            *comparison = *comparison + *step;
            *direction = 0;
            if (*step * 2 / 3 > 2)
            {
                *step = *step * 2 / 3;
            }
            else
            {
                *step = 2;
            }
        }

        double finalComparison = *comparison;
        Debug.WriteLine("In prepare, cmp_st = " + finalComparison.ToString());
    }

    /// <summary>
    /// Windows Forms requires a single-threaded apartment.
    /// </summary>
    [STAThread]
    internal static int Main(string[] args)
    {
        Application.EnableVisualStyles();
        // This must run before any form is created, so it comes before Form1.
        Application.SetCompatibleTextRenderingDefault(false);
        Form form = new SimpleUpDown.Form1();
        Application.Run(form);
        return 0;
    }

    internal static double Square(double x)
    {
        return x * x;
    }

    /// <summary>
    /// Three multiplicative congruential generators (moduli 30269, 30307, 30323) are summed and the
    /// fractional part is kept; the seeds at offsets 8, 12 and 16 must start nonzero or they stay
    /// zero.
    /// </summary>
    internal unsafe static double NextUniform(MyLib.WHrn* generator)
    {
        byte* fields = (byte*)generator;
        int* seed1 = (int*)(fields + 8);
        int* seed2 = (int*)(fields + 12);
        int* seed3 = (int*)(fields + 16);
        double* value = (double*)(fields + 24);
        // Zero is redrawn, so the result lies strictly in (0, 1).
        do
        {
            *seed1 = (int)((uint)(*seed1 * 171) % 30269u);
            *seed2 = (int)((uint)(*seed2 * 172) % 30307u);
            *seed3 = (int)((uint)(*seed3 * 170) % 30323u);
            *value = (uint)(*seed1) / 30269.0 + (uint)(*seed2) / 30307.0 + (uint)(*seed3) / 30323.0;
            *value = *value - Math.Truncate(*value);
        }
        while (*value <= 0.0);
        return *value;
    }

    internal unsafe static double NextStandardNormal(MyLib.NormalRN* generator)
    {
        double radiusSquared, first, factor, result;
        // Points outside the unit disc, or at its centre, are rejected so the logarithm below is
        // negative and finite.
        do
        {
            first = 2.0 * NextUniform((MyLib.WHrn*)generator) - 1.0;
            double second = 2.0 * NextUniform((MyLib.WHrn*)generator) - 1.0;
            radiusSquared = Square(first) + Square(second);
        }
        while (radiusSquared >= 1.0 || radiusSquared <= 0.0);
        // Only the first coordinate is used; the second variate is discarded.
        factor = Math.Sqrt(-2.0 * Math.Log(radiusSquared) / radiusSquared);
        result = factor * first;
        return result;
    }

    internal unsafe static double NextNormal(MyLib.NormalRN* generator, double m, double s)
    {
        return s * NextStandardNormal(generator) + m;
    }

    /// <summary>
    /// Same draw as NextStandardNormal, but both independent normals are returned.
    /// </summary>
    internal unsafe static void NextNormalPair(MyLib.NormalRN* generator, double* n1, double* n2)
    {
        double radiusSquared, factor, first, second;
        do
        {
            first = 2.0 * NextUniform((MyLib.WHrn*)generator) - 1.0;
            second = 2.0 * NextUniform((MyLib.WHrn*)generator) - 1.0;
            radiusSquared = Square(first) + Square(second);
        }
        while (radiusSquared >= 1.0 || radiusSquared <= 0.0);
        factor = Math.Sqrt(-2.0 * Math.Log(radiusSquared) / radiusSquared);
        *n1 = factor * first;
        *n2 = factor * second;
    }
}
