using System;
using System.Collections.Generic;
using System.IO;

//The engine table (engines.tsv, beside the game): engine and gyro weights in tons for each engine rating, per engine and gyro family.
public class EnginesReader
{
    public class Row
    {
        public int Rate;
        public float Std, XL, Light, Compact, ICE, Fission, XXL, Cell;          //Engine weight by CriticalBlueprint.EngineFamily.
        public float Gyro, CompactGyro, XLGyro, HDGyro;                          //Gyro weight by CriticalBlueprint.GyroFamily.
    }

    static readonly string path = Path.Combine(AppContext.BaseDirectory, "engines.tsv");

    private Dictionary<int, Row> rows = new Dictionary<int, Row>();

    public EnginesReader() : this(File.ReadAllText(path))
    {
    }

    public EnginesReader(string tsv)                                             //First line names the columns, as the Row fields.
    {
        string[] header;
        foreach (string[] cells in TsvTable.Rows(tsv, out header))
        {
            Row row = new Row();

            for (int c = 0; c < header.Length && c < cells.Length; c++)
            {
                if (typeof(Row).GetField(header[c]) != null)
                {
                    TsvTable.Set(row, header[c], cells[c]);
                }
            }

            rows[row.Rate] = row;
        }
    }

    public Row Find_Rate(int rate)                                               //Null if the table has no such rating.
    {
        Row r = null;
        rows.TryGetValue(rate, out r);
        return r;
    }
}
