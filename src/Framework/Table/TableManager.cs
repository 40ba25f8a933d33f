/*
 * Reads tab-separated text tables from resources into typed rows. Table<T> maps each header cell
 * to the public field of the same name on T and indexes rows by their Id column. TableManager
 * keeps one table per row type. Each table loads on first access, or all at once through
 * LoadDataAsync.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;

public class Table<T> where T : new()
{
    private T[] rows;
    private Dictionary<int, T> rowMap = new Dictionary<int, T>();

    public int RowCount { get { return rows.Length; } }

    public Table(string path)
    {
        // Carriage returns are stripped and blank lines dropped, so the first remaining line is
        // the header and each later line is a row.
        string[] lines = Resources.Load<TextAsset>(path).text.Replace("\r", "").Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        string[] head = lines[0].Split('\t');
        rows = new T[lines.Length - 1];
        for (int i = 1; i < lines.Length; i++)
        {
            string[] cells = lines[i].Split('\t');
            T row = new T();
            // Only cells present in both the header and the line are read. Short lines leave the
            // remaining fields at their defaults, and headers with no matching field are skipped.
            for (int c = 0; c < head.Length && c < cells.Length; c++)
            {
                FieldInfo field = typeof(T).GetField(head[c]);
                if (field != null)
                {
                    field.SetValue(row, Convert.ChangeType(cells[c], field.FieldType, CultureInfo.InvariantCulture));
                }
                if (head[c] == "Id")
                {
                    // A later row with the same Id replaces the earlier one in the map, though
                    // both stay in rows. Without an Id column, GetRow finds nothing.
                    rowMap[int.Parse(cells[c])] = row;
                }
            }
            rows[i - 1] = row;
        }
    }

    public T GetRow(int id)
    {
        T row;
        // Unknown ids give default(T), which is null for the row classes.
        rowMap.TryGetValue(id, out row);
        return row;
    }

    public T[] GetRows()
    {
        // Returns the table's own array, not a copy.
        return rows;
    }
}

public class TableManager
{
    private static TableManager instance;
    public static TableManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new TableManager();
            }
            return instance;
        }
    }

    private Table<LevelRow> levelTable;
    private Table<HeroRow> heroTable;
    private Table<ArrowRow> arrowTable;
    private Table<StoreRow> storeTable;
    private Table<RankRow> rankTable;

    public Table<LevelRow> LevelTable { get { return levelTable ?? (levelTable = new Table<LevelRow>("Table/Level")); } }
    public Table<HeroRow> HeroTable { get { return heroTable ?? (heroTable = new Table<HeroRow>("Table/Hero")); } }
    public Table<ArrowRow> ArrowTable { get { return arrowTable ?? (arrowTable = new Table<ArrowRow>("Table/Arrow")); } }
    public Table<StoreRow> StoreTable { get { return storeTable ?? (storeTable = new Table<StoreRow>("Table/Store")); } }
    public Table<RankRow> RankTable { get { return rankTable ?? (rankTable = new Table<RankRow>("Table/Rank")); } }

    /// <summary>
    /// A coroutine that loads one table per frame, replacing any table already loaded.
    /// </summary>
    public IEnumerator LoadDataAsync(MonoBehaviour mono)
    {
        levelTable = new Table<LevelRow>("Table/Level");
        yield return null;
        heroTable = new Table<HeroRow>("Table/Hero");
        yield return null;
        arrowTable = new Table<ArrowRow>("Table/Arrow");
        yield return null;
        storeTable = new Table<StoreRow>("Table/Store");
        yield return null;
        rankTable = new Table<RankRow>("Table/Rank");
    }
}
