// Stand-in for the hardware protection key and its driver, a device these machines lack. It holds
// only the members that src/ calls. No key is attached in a run of the program, so the unit search
// reports 12 ("no key inserted"); only a test's own call attaches keys, by adding 64-cell arrays to
// Units.
using System.Collections.Generic;

public class Superpro
{
    public const int SPRO_APIPACKET_SIZE = 1024;

    // The status returned when no (further) key is found.
    private const int SP_UNIT_NOT_FOUND = 12;
    // The status returned when a counter cell is already 0.
    private const int SP_COUNTER_AT_ZERO = 1;

    /// <summary>
    /// The attached keys, each 64 cells.
    /// </summary>
    public List<ushort[]> Units = new List<ushort[]>();

    private int unit = -1;

    public int RNBOsproFormatPacket(int packetSize)
    {
        return 0;
    }

    public int RNBOsproInitialize()
    {
        return 0;
    }

    public int RNBOsproSetContactServer(string serverName)
    {
        return 0;
    }

    public int RNBOsproFindFirstUnit(ushort developerId)
    {
        unit = -1;
        return RNBOsproFindNextUnit();
    }

    public int RNBOsproFindNextUnit()
    {
        if (unit + 1 >= Units.Count)
        {
            return SP_UNIT_NOT_FOUND;
        }
        unit++;
        return 0;
    }

    public int RNBOsproRead(ushort address, ref ushort data)
    {
        data = Units[unit][address];
        return 0;
    }

    public int RNBOsproWrite(ushort writePassword, ushort address, ref ushort data, ref byte accessCode)
    {
        Units[unit][address] = data;
        return 0;
    }

    public int RNBOsproDecrement(ushort writePassword, ushort address)
    {
        if (Units[unit][address] == 0)
        {
            return SP_COUNTER_AT_ZERO;
        }
        Units[unit][address]--;
        return 0;
    }
}
