/*
 * Parses four command-line arguments into static fields and, for /CHK, runs the hardware key check
 * in SentinelCheck, which reads SerialNum from here and stores LMDate and TDDate back. The exit
 * code reports the outcome: 0 for bad arguments or other commands, a value derived from
 * ProgramCode on success, and its negative on failure.
 */
using System;
using System.Windows.Forms;

class MainApplication
{
    public static string g_Command;
    public static int ProgramCode;
    public static Superpro oSuperPro = new Superpro();
    public static string SerialNum;
    public static int g_MsgFlag;
    public static string LMDate;
    public static string TDDate;

    public static void Main()
    {
        // Index 0 is the program path, so arguments are read from index 1, and a value that fails
        // integer conversion exits with 0.
        int argumentCount = Environment.GetCommandLineArgs().Length;
        for (int i = 1; i < argumentCount; i++)
        {
            string argument = Environment.GetCommandLineArgs()[i];
            try
            {
                if (i == 1)
                {
                    g_Command = argument;
                }

                if (i == 2)
                {
                    ProgramCode = Convert.ToInt32(argument);
                }

                if (i == 3)
                {
                    SerialNum = argument;
                }

                if (i == 4)
                {
                    g_MsgFlag = Convert.ToInt32(argument);
                }
            }
            catch
            {
                Environment.Exit(0);
            }
        }

        if (argumentCount != 5)
        {
            Environment.Exit(0);
        }

        // Integer division throughout: ProgramCode 21 gives 7 + 3 + 128 = 138, and 138 % 127 = 11.
        int resultCode = ProgramCode / 3 + ProgramCode / 7 + 128;
        resultCode %= 127;
        if (g_Command == "/CHK")
        {
            if (SentinelCheck.Sp_Pro_Env())
            {
                // Success exits with resultCode + 1, which is never 0. For the example code 100 this
                // is 49, and failure exits with -49.
                Environment.Exit(resultCode + 1);
            }
            else
            {
                // Only a flag of 1 adds this summary message; SentinelCheck shows its own messages
                // either way.
                if (g_MsgFlag == 1)
                {
                    MessageBox.Show("* 認証に失敗しました");
                }
                Environment.Exit(-(resultCode + 1));
            }

            return;
        }

        Environment.Exit(0);
    }
}
