/*
 * Checks a Sentinel SuperPro hardware key against the command-line serial number and enforces the
 * dates and use count kept in its cells. Sp_Pro_Env runs in a fixed order: driver setup, finding a
 * unit whose cells from 48 on match the serial, validating the registration date, then the
 * flag-gated expiry date and the last-use date with its counter. Every failure shows a message box
 * and returns false at once. On success it writes today's date into cells 32 to 39 for the next
 * run, and conv_stod turns two-character fields into numbers.
 */
using System;
using System.Windows.Forms;

public static class SentinelCheck
{
    public static bool Sp_Pro_Env()
    {
        ushort DLPARAM = Convert.ToUInt16(28102);   // UInt16 (%H6DC6)
        ushort SP_SWORD = Convert.ToUInt16(62200);  // UInt16 (%HF2F8)

        int SP_OK = 0;
        char[] wk = new char[12];
        char[] sw = new char[16];
        int ii;
        bool ret = true;

        // Only the first 12 characters of SerialNum are compared below; sw holds 16 cells but its
        // last four are not compared.
        wk = MainApplication.SerialNum.ToCharArray();

        // SuperPro データ初期化
        int iSPRO_STATUS = MainApplication.oSuperPro.RNBOsproFormatPacket(Superpro.SPRO_APIPACKET_SIZE);
        // Initialize runs only when formatting the packet returned 0; a nonzero format status
        // skips it and is reported by the check below.
        if (iSPRO_STATUS == 0)
        {
            iSPRO_STATUS = MainApplication.oSuperPro.RNBOsproInitialize();
        }

        // ドライバーデータ初期化
        if (iSPRO_STATUS > 0)
        {
            MessageBox.Show(
                "Driver Initialization Error  SP_STATUS="
                + iSPRO_STATUS + System.Environment.NewLine
                + "Sentinel System Driver が正しくインストールされているか確認して下さい。",
                "プロテクトエラー",
                MessageBoxButtons.OK,
                MessageBoxIcon.Exclamation
            );
            ret = false;
            return ret;
        }

        iSPRO_STATUS = MainApplication.oSuperPro.RNBOsproSetContactServer("no-net");
        if (iSPRO_STATUS > 0)
        {
            MessageBox.Show("SetContactServer Error  SP_STATUS=" + iSPRO_STATUS,
                            "プロテクトエラー", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            ret = false;
            return ret;
        }

        // シリアルナンバーチェック
        iSPRO_STATUS = MainApplication.oSuperPro.RNBOsproFindFirstUnit(DLPARAM);
        // Status 12 and 59 get their own messages; any other nonzero status falls through to the
        // generic not-connected message.
        if (iSPRO_STATUS == 12)
        {
            // 未挿入処理
            MessageBox.Show(
                "Driver Initialization Error  SP_STATUS="
                + iSPRO_STATUS + System.Environment.NewLine
                + "Sentinel System Driver が正しくインストールされているか確認して下さい。",
                "プロテクトエラー",
                MessageBoxButtons.OK,
                MessageBoxIcon.Exclamation
            );
            ret = false;
            return ret;
        }

        if (iSPRO_STATUS == 59)
        {
            // FAIL_ON_DRIVER_COMM
            MessageBox.Show(
                "SP_FAIL_ON_DRIVER_COMM SP_STATUS=" + iSPRO_STATUS + System.Environment.NewLine + System.Environment.NewLine + "Sentinel System Driver が古い可能性があります。" + System.Environment.NewLine + "最新のドライバーをインストールして下さい。",
                "プロテクトエラー",
                MessageBoxButtons.OK,
                MessageBoxIcon.Exclamation
            );
            ret = false;
            return ret;
        }

        if (iSPRO_STATUS != SP_OK)
        {
            MessageBox.Show(
                "SuperProが未接続です。 SP_STATUS=" + iSPRO_STATUS,
                "プロテクトエラー",
                MessageBoxButtons.OK,
                MessageBoxIcon.Exclamation
            );
            ret = false;
            return ret;
        }

        // 正当性チェック
        int checkcnt = 0;
        // Tries at most 11 units: each pass reads cells 48 to 63 of the current unit into sw and
        // compares the first 12 characters with the serial. A mismatch moves to the next unit and
        // starts a new pass; when no next unit exists the mismatch message ends the check. A full
        // match sets checkcnt and stops.
        for (int it = 0; it < 11; it++)
        {
            int ii2 = 0;
            ushort pData = 0;
            for (ushort i = 48; i <= 63; i++)
            {
                iSPRO_STATUS = MainApplication.oSuperPro.RNBOsproRead(i, ref pData);
                if (iSPRO_STATUS == SP_OK)
                {
                    // Each 16-bit cell becomes one character, so ii2 runs 0 to 15 and fills all of
                    // sw.
                    sw[ii2] = (char)pData;
                    ii2++;
                }
                else
                {
                    MessageBox.Show(
                        "読み込みエラー。 SP_STATUS=" + iSPRO_STATUS,
                        "プロテクトエラー",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Exclamation
                    );
                    ret = false;
                    return ret;
                }
            }

            ii = 0;
            for (int jj = 0; jj < 12; jj++)
            {
                if (wk[jj] != sw[jj])
                {
                    iSPRO_STATUS = MainApplication.oSuperPro.RNBOsproFindNextUnit();
                    if (iSPRO_STATUS == SP_OK)
                    {
                        // Leaves the compare loop with ii below 12, so this pass records no match
                        // and the next pass reads the newly found unit.
                        break;
                    }
                    MessageBox.Show(
                        "シリアルナンバーが一致しません。" + System.Environment.NewLine + "ハードウェアキーのタグを確認して下さい。",
                        "シリアルナンバーエラー",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Exclamation
                    );
                    ret = false;
                    return ret;
                }
                ii++;
            }
            if (ii == 12)
            {
                checkcnt = 1;
                break;
            }
        }
        // Reached without a match only when all 11 passes mismatched and each still found another
        // unit.
        if (checkcnt != 1)
        {
            MessageBox.Show(
                "シリアルナンバーが一致しません。" + System.Environment.NewLine + "ハードウェアキーのタグを確認して下さい。",
                "シリアルナンバーエラー",
                MessageBoxButtons.OK,
                MessageBoxIcon.Exclamation
            );
            ret = false;
            return ret;
        }
        // 登録日付取得
        string addate = "";
        ushort pLData = 0;
        // Cells 8 to 15 give an eight-character date; year, month and day are read as two
        // characters at positions 0, 3 and 6, skipping the separators at 2 and 5.
        for (ushort i = 8; i <= 15; i++)
        {
            iSPRO_STATUS = MainApplication.oSuperPro.RNBOsproRead(i, ref pLData);
            if (iSPRO_STATUS == SP_OK)
            {
                addate = addate + ((char)pLData).ToString();
            }
            else
            {
                MessageBox.Show("登録日付が未設定です。", "プロテクトエラー", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                ret = false;
                return ret;
            }
        }
        int ii3 = (int)conv_stod(addate.Substring(0, 2));
        int iii = (int)conv_stod(addate.Substring(3, 2));
        int iv = (int)conv_stod(addate.Substring(6, 2));
        // conv_stod returns 0 for unreadable text, so a bad month or day fails the range test.
        // Two-digit years 38 to 69 are rejected, and this registration date is only validated, not
        // used later.
        if (ii3 > 37 && ii3 < 70 || iii < 1 || iii > 12 || iv < 1 || iv > 31)
        {
            MessageBox.Show("登録日付が正しくありません。", "プロテクトエラー", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            ret = false;
            return ret;
        }
        ushort uLDT = 0;
        string lmdate = "";
        iSPRO_STATUS = MainApplication.oSuperPro.RNBOsproRead(25, ref uLDT);
        if (iSPRO_STATUS != SP_OK)
        {
            MessageBox.Show("読み込みエラー。 SP_STATUS=" + iSPRO_STATUS, "プロテクトエラー", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            ret = false;
            return ret;
        }

        // A value of 1 in cell 25 turns on the expiry check; any other value skips it, and LMDate
        // then stays unset.
        if (uLDT == 1)
        {
            for (ushort i = 16; i <= 23; i++)
            {
                // uLDT is reused as the read buffer; the loop runs on i, so the flag value is no
                // longer needed.
                iSPRO_STATUS = MainApplication.oSuperPro.RNBOsproRead(i, ref uLDT);
                if (iSPRO_STATUS == SP_OK)
                {
                    lmdate = lmdate + ((char)uLDT).ToString();
                }
                else
                {
                    MessageBox.Show("読み込みエラー。 SP_STATUS=" + iSPRO_STATUS, "プロテクトエラー", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    ret = false;
                    return ret;
                }
            }

            int ii4 = (int)conv_stod(lmdate.Substring(0, 2));
            int iiiii = (int)conv_stod(lmdate.Substring(3, 2));
            int iiv = (int)conv_stod(lmdate.Substring(6, 2));
            if (ii4 > 37 && ii4 < 70 || iiiii < 1 || iiiii > 12 || iiv < 1 || iiv > 31)
            {
                MessageBox.Show("使用期限が正しくありません。", "プロテクトエラー", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                ret = false;
                return ret;
            }

            int lman;
            int lmnew;
            // Years 90 to 99 map to the 1900s and all others to the 2000s; with 38 to 69 rejected,
            // 70 to 89 become 2070 to 2089.
            if (ii4 >= 90)
            {
                // 1900年を上回ったときの処理
                lman = 1900 + ii4;
            }
            else
            {
                // 1900年を下回ったときの処理
                lman = 2000 + ii4;
            }
            MainApplication.LMDate = string.Format("{0:D4}/{1:D2}/{2:D2}", lman, iiiii, iiv);
            // Packing as year * 10000 + month * 100 + day makes integer order match calendar
            // order, so month 4 day 5 adds 405 to the year part. Only a limit before today fails,
            // so the limit day itself still passes.
            lman = (lman * 10000) + (iiiii * 100) + iiv;
            DateTime now = DateTime.Now;
            lmnew = (now.Year * 10000) + (now.Month * 100) + now.Day;
            if (lman < lmnew)
            {
                // 使用期間超過
                MessageBox.Show("使用期限が過ぎています。", "プロテクトエラー", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                ret = false;
                return ret;
            }
        }

        // 使用回数チェック
        ushort uTDT = 0;
        string tddate = "";
        iSPRO_STATUS = MainApplication.oSuperPro.RNBOsproRead(26, ref uTDT);
        if (iSPRO_STATUS != SP_OK)
        {
            MessageBox.Show("読み込みエラー。 SP_STATUS=" + iSPRO_STATUS, "プロテクトエラー", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            ret = false;
            return ret;
        }

        // A value of 1 in cell 26 turns on the use counter, driven by the last-use date in cells
        // 32 to 39.
        if (uTDT == 1)
        {
            for (ushort i = 32; i <= 39; i++)
            {
                iSPRO_STATUS = MainApplication.oSuperPro.RNBOsproRead(i, ref uTDT);
                if (iSPRO_STATUS != SP_OK)
                {
                    MessageBox.Show("読み込みエラー。 SP_STATUS=" + iSPRO_STATUS, "プロテクトエラー", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    ret = false;
                    return ret;
                }
                tddate = tddate + ((char)uTDT).ToString();
            }

            int ii5 = (int)conv_stod(tddate.Substring(0, 2));
            int iiiiii = (int)conv_stod(tddate.Substring(3, 2));
            int iiivi = (int)conv_stod(tddate.Substring(6, 2));
            if (ii5 > 37 && ii5 < 70 || iiiiii < 1 || iiiiii > 12 || iiivi < 1 || iiivi > 31)
            {
                MessageBox.Show("最終使用日が正しくありません。", "プロテクトエラー", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                ret = false;
                return ret;
            }

            int tman;
            int tmnew;
            if (ii5 >= 90)
            {
                tman = (1900 + ii5) * 10000;
            }
            else
            {
                tman = (2000 + ii5) * 10000;
            }
            tman = tman + (iiiiii * 100) + iiivi;
            DateTime now2 = DateTime.Now;
            tmnew = (now2.Year * 10000) + (now2.Month * 100) + now2.Day;
            // The counter in cell 24 is decremented only when today is later than the stored
            // last-use date; since that date is rewritten below, further runs on the same day do
            // not decrement again. A failed decrement is reported as the uses being spent.
            if (tmnew > tman)
            {
                iSPRO_STATUS = MainApplication.oSuperPro.RNBOsproDecrement(SP_SWORD, 24);
                if (iSPRO_STATUS != SP_OK)
                {
                    MessageBox.Show("使用回数が過ぎています。", "プロテクトエラー", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    ret = false;
                    return ret;
                }
            }

            // A stored date later than today means the clock is behind the last recorded use, so
            // the check fails instead of writing an earlier date.
            if (tmnew < tman)
            {
                MessageBox.Show("システム日付が正しくありません。", "プロテクトエラー", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                ret = false;
                return ret;
            }
        }

        // Runs whether or not the counter flag is set, so cells 32 to 39 are written on every pass
        // that clears the checks above.
        DateTime nowNew = DateTime.Now;
        MainApplication.TDDate = string.Format("{0:D4}/{1:D2}/{2:D2}", nowNew.Year, nowNew.Month, nowNew.Day);
        // From index 2, TDDate (yyyy/mm/dd) gives yy/mm/dd for cells 32 to 39. These are the same
        // cells read above with year, month and day at positions 0, 3 and 6.
        char[] array = MainApplication.TDDate.ToCharArray();
        byte cNul = 0;
        int dateIndex = 2;
        for (ushort i = 32; i <= 39; i++)
        {
            uTDT = array[dateIndex];
            // Each date character is written as one 16-bit cell value, matching how the reads
            // above rebuild the string.
            iSPRO_STATUS = MainApplication.oSuperPro.RNBOsproWrite(SP_SWORD, i, ref uTDT, ref cNul);
            if (iSPRO_STATUS != SP_OK)
            {
                MessageBox.Show("書き込みエラー。 SP_STATUS=" + iSPRO_STATUS, "プロテクトエラー", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                ret = false;
                return ret;
            }
            dateIndex++;
        }
        // ret is still true here; every failing step has already returned false.
        return ret;
    }

    public static double conv_stod(object value)
    {
        try
        {
            return Convert.ToDouble(value);
        }
        catch
        {
            return 0;
        }
    }
}
