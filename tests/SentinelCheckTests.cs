using System;
using System.Globalization;
using System.Windows.Forms;
using Xunit;

public class SentinelCheckTests : IDisposable
{
    private const string Serial = "ABCDEFGHIJKL";

    /// <summary>
    /// xUnit creates a new instance for each test, so every test starts with the fixed serial and
    /// no attached keys, and Dispose empties the list again afterwards.
    /// </summary>
    public SentinelCheckTests()
    {
        MainApplication.SerialNum = Serial;
        MainApplication.oSuperPro.Units.Clear();
    }

    public void Dispose()
    {
        MainApplication.oSuperPro.Units.Clear();
    }

    private static string Day(int offset)
    {
        // The invariant culture keeps "/" as the separator whatever the machine's culture, giving
        // the eight characters that fill one date field.
        return DateTime.Today.AddDays(offset).ToString("yy/MM/dd", CultureInfo.InvariantCulture);
    }

    private static void Put(ushort[] key, int first, string text)
    {
        for (int i = 0; i < text.Length; i++)
        {
            key[first + i] = text[i];
        }
    }

    private static string Get(ushort[] key, int first, int length)
    {
        char[] text = new char[length];
        for (int i = 0; i < length; i++)
        {
            text[i] = (char)key[first + i];
        }
        return new string(text);
    }

    /// <summary>
    /// The serial goes into cells 48–59 and the registration date into cells 8–15.
    /// </summary>
    private static ushort[] Attach(string serial, string registered)
    {
        ushort[] key = new ushort[64];
        Put(key, 48, serial);
        Put(key, 8, registered);
        MainApplication.oSuperPro.Units.Add(key);
        return key;
    }

    /// <summary>
    /// Cell 26 is set to 1, the counter goes into cell 24 and the last-use date into cells 32–39,
    /// on a key registered 100 days ago.
    /// </summary>
    private static ushort[] AttachCounted(string lastUse, ushort counter)
    {
        ushort[] key = Attach(Serial, Day(-100));
        key[26] = 1;
        key[24] = counter;
        Put(key, 32, lastUse);
        return key;
    }

    // Runs the check and returns its result with the caption of the message box it showed, or null.
    private static Tuple<bool, string> Check()
    {
        string caption = null;
        using (Timer timer = new Timer { Interval = 100 })
        {
            // A Windows Forms timer ticks only while a message loop runs, such as the one a modal
            // box opened by the check runs. Each tick closes the first open form and records its
            // Text, and with no box shown the caption stays null.
            timer.Tick += (sender, e) =>
            {
                foreach (Form form in Application.OpenForms)
                {
                    caption = form.Text;
                    form.Close();
                    return;
                }
            };
            timer.Start();
            bool result = SentinelCheck.Sp_Pro_Env();
            timer.Stop();
            return Tuple.Create(result, caption);
        }
    }

    [Fact]
    public void SecondOfTwoKeysMatchingTheSerialPasses()
    {
        Attach("ZZZZZZZZZZZZ", Day(-100));
        Attach(Serial, Day(-100));
        Assert.Equal(Tuple.Create(true, (string)null), Check());
    }

    [Fact]
    public void NoKeyMatchingTheSerialFails()
    {
        Attach("ZZZZZZZZZZZZ", Day(-100));
        Attach("ABCDEFGHIJKZ", Day(-100));
        Assert.Equal(Tuple.Create(false, "シリアルナンバーエラー"), Check());
    }

    [Fact]
    public void BadRegistrationDateOrPastExpiryFails()
    {
        // Month 13 is not a valid date.
        Attach(Serial, "25/13/01");
        Assert.Equal(Tuple.Create(false, "プロテクトエラー"), Check());

        MainApplication.oSuperPro.Units.Clear();
        ushort[] key = Attach(Serial, Day(-100));
        // Setting cell 25 to 1, with yesterday's date in cells 16–23, makes the key already
        // expired.
        key[25] = 1;
        Put(key, 16, Day(-1));
        Assert.Equal(Tuple.Create(false, "プロテクトエラー"), Check());
    }

    [Fact]
    public void UsageCountdownTakesOneADayAndRefusesZeroOrAClockSetBack()
    {
        ushort[] key = AttachCounted(Day(-1), 3);
        Assert.Equal(Tuple.Create(true, (string)null), Check());
        Assert.Equal(2, key[24]);

        MainApplication.oSuperPro.Units.Clear();
        AttachCounted(Day(-1), 0);
        Assert.Equal(Tuple.Create(false, "プロテクトエラー"), Check());

        MainApplication.oSuperPro.Units.Clear();
        // A last-use date of tomorrow looks like a clock that was set back, so the check fails and
        // leaves the counter at 3.
        key = AttachCounted(Day(1), 3);
        Assert.Equal(Tuple.Create(false, "プロテクトエラー"), Check());
        Assert.Equal(3, key[24]);
    }

    [Fact]
    public void SecondRunOnTheSameDayPassesWithoutTakingACount()
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        // The invariant culture makes the date the check writes into cells 32–39 comparable with
        // Day(0). The finally block restores the culture for later tests.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        try
        {
            ushort[] key = AttachCounted(Day(-1), 3);
            Assert.Equal(Tuple.Create(true, (string)null), Check());
            Assert.Equal(Tuple.Create(true, (string)null), Check());
            Assert.Equal(2, key[24]);
            Assert.Equal(Day(0), Get(key, 32, 8));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }
}
