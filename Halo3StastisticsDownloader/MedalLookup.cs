/*
 * Maps names read from downloaded pages to IDs in database tables through OleDb and caches each
 * answer in memory. Most lookups follow one path: return the cached ID, else run a prepared
 * select, else insert the name and repeat the lookup so the ID the database assigned is read back.
 * MedalLookup also keeps a difficulty per medal image and folds two image sizes onto one row.
 * LimitedCachedNamedLookup caps its cache and evicts the least recently used name. The small
 * subclasses only bind the generic classes to particular tables and columns.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;

/// <summary>
/// Cache entry for one medal image, holding the MedalID and Difficulty read from its Medals row.
/// </summary>
public struct Medal
{
    public Medal(string Image, int ID, float Difficulty)
    {
        this.Image = Image;
        this.ID = ID;
        this.Difficulty = Difficulty;
    }
    public string Image;
    public int ID;
    public float Difficulty;
}

public class MedalLookup
{
    private OleDbCommand Select;
    private OleDbCommand Add;
    private Dictionary<string, Medal> Cache = new Dictionary<string, Medal>();

    public MedalLookup(OleDbConnection Connection)
    {
        // OleDb binds parameters by position, not by name, so the order of Parameters.Add must
        // follow the order of the bracketed placeholders in the SQL.
        Select = new OleDbCommand("Select MedalID, Difficulty from Medals where MedalImage = [szImage]", Connection);
        Select.Parameters.Add(new OleDbParameter("szImage", OleDbType.VarChar, 50));
        Select.Prepare();

        // New medals are inserted with Difficulty 1; the name and description are written to the
        // table but are not cached.
        Add = new OleDbCommand(@"Insert Into Medals (MedalImage, MedalName, Description, Difficulty) 
            Select [szImage], [szMedalName], [szDescription], 1;", Connection);
        Add.Parameters.Add(new OleDbParameter("szImage", OleDbType.VarChar, 50));
        Add.Parameters.Add(new OleDbParameter("szMedalName", OleDbType.VarChar, 255));
        Add.Parameters.Add(new OleDbParameter("szDescription", OleDbType.VarChar, 255));
        Add.Prepare();
    }

    /// <summary>
    /// A cache miss reads the row once and keeps the ID and difficulty together, which
    /// GetDifficulty later relies on. An image with no row throws, so unseen images have to go
    /// through the three-argument overload first.
    /// </summary>
    public int GetID(string Image)
    {
        // Short names ending in "40" are mapped to the "25" variant so both image sizes share one
        // medal row; only the suffix is changed.
        if (Image.Length < 36 && Image.EndsWith("40")) // There are hq and non-hq images, this fixes it.
            Image = Image.Substring(0, Image.Length - 2) + "25";

        if (Cache.ContainsKey(Image))
            return Cache[Image].ID;

        Select.Parameters[0].Value = Image;
        // Only the first row of the single result set is read.
        OleDbDataReader read = Select.ExecuteReader(System.Data.CommandBehavior.SingleResult);
        if (read.Read())
        {
            Cache.Add(Image, new Medal(Image, read.GetInt32(0), read.GetFloat(1)));
            read.Close();
            return Cache[Image].ID;
        }
        read.Close();
        // Unknown items should always be loaded into the database!
        throw new ArgumentOutOfRangeException("The image ID requested was unexpectedly not in the cache.");
    }

    /// <summary>
    /// Reads the cache only, so it works just for images already looked up through GetID; any other
    /// image makes the dictionary indexer throw KeyNotFoundException. The same size mapping
    /// applies, so a short "abc_40" reads the entry stored for "abc_25".
    /// </summary>
    public float GetDifficulty(string Image)
    {
        if (Image.Length < 36 && Image.EndsWith("40")) // There are hq and non-hq images, this fixes it.
            Image = Image.Substring(0, Image.Length - 2) + "25";
        
        return Cache[Image].Difficulty;
    }

    public int GetID(string Image, string Name, string Description)
    {
        // The same "40" to "25" mapping as the one-argument GetID, which re-reads the row below.
        if (Image.Length < 36 && Image.EndsWith("40")) // There are hq and non-hq images, this fixes it.
            Image = Image.Substring(0, Image.Length - 2) + "25";

        if (Cache.ContainsKey(Image))
            return Cache[Image].ID;

        Select.Parameters[0].Value = Image;
        OleDbDataReader read = Select.ExecuteReader(System.Data.CommandBehavior.SingleResult);
        if (read.Read())
        {
            Cache.Add(Image, new Medal(Image, read.GetInt32(0), read.GetFloat(1)));
            read.Close();
            return Cache[Image].ID;
        }
        read.Close();
        Add.Parameters[0].Value = Image;
        Add.Parameters[1].Value = Name;
        Add.Parameters[2].Value = Description;
        // After the insert, the one-argument GetID finds the new row and caches its MedalID with
        // the Difficulty of 1.
        Add.ExecuteNonQuery();
        return GetID(Image);
    }
}


/// <summary>
/// Generic name-to-ID cache over one table, where the type parameter Value is the looked-up name
/// and Key is the returned column. Entries are never evicted.
/// </summary>
public class CachedNamedLookup<Value, Key>
{
    protected OleDbCommand Select;
    protected OleDbCommand Add;
    private Dictionary<Value, Key> Cache = new Dictionary<Value, Key>();

    public CachedNamedLookup(string Table, string IDColumn, string NameColumn, OleDbConnection Connection)
    {
        // Table and column names are formatted into the SQL text, while the looked-up name is
        // passed through the parameter.
        Select = new OleDbCommand(string.Format("Select {0} from {1} where {2} = [a];", IDColumn, Table, NameColumn), Connection);
        Select.Parameters.Add(new OleDbParameter("a", OleDbType.Variant));
        Select.Prepare();

        Add = new OleDbCommand(string.Format("Insert Into {0} ({1}) SELECT [a];", Table, NameColumn), Connection);
        Add.Parameters.Add(new OleDbParameter("a", OleDbType.Variant));
        Add.Prepare();
    }

    public Key GetID(Value Name)
    {
        if (Cache.ContainsKey(Name))
            return Cache[Name];

        Select.Parameters[0].Value = Name;
        object result = Select.ExecuteScalar();

        // ExecuteScalar returns null when no row matches, which is the signal to insert. A
        // matching row's first column is cast straight to Key.
        if (result != null)
        {
            Cache.Add(Name, (Key)result);
            return (Key)result;
        }
        // Insert, then recurse: the second call finds the new row by name and caches its ID.
        Add.Parameters[0].Value = Name;
        Add.ExecuteNonQuery();
        return GetID(Name);
    }
}

/// <summary>
/// Colors are found by PlayerColor and return ColorTitle rather than a numeric ID.
/// </summary>
public class ColorLookup : CachedNamedLookup<string, string>
{
    public ColorLookup(OleDbConnection Connection)
        : base("Colors", "ColorTitle", "PlayerColor", Connection)
    {
        // The replacement insert fills ColorTitle with '-New-', so GetID returns "-New-" for a
        // color seen for the first time, and that value stays cached.
        Add.CommandText = "Insert Into Colors (PlayerColor, ColorTitle) SELECT [a], '-New-';";
        Add.Prepare();
    }
}

/// <summary>
/// Works like CachedNamedLookup, but the cache is bounded. LastNEntries keeps names in order of
/// use, and the oldest name is dropped once the cache holds more than MaxCount.
/// </summary>
public class LimitedCachedNamedLookup<Value, Key>
{
    protected OleDbCommand Select;
    protected OleDbCommand Add;
    private LinkedList<Value> LastNEntries = new LinkedList<Value>();
    private Dictionary<Value, Key> Cache = new Dictionary<Value, Key>();
    /// <summary>
    /// The constructor overwrites this; 16 is only the field initializer.
    /// </summary>
    private int MaxCount = 16;

    public LimitedCachedNamedLookup(int MaxCount, string Table, string IDColumn, string NameColumn, OleDbConnection Connection)
    {
        this.MaxCount = MaxCount;
        Select = new OleDbCommand(string.Format("Select {0} from {1} where {2} = [a];", IDColumn, Table, NameColumn), Connection);
        Select.Parameters.Add(new OleDbParameter("a", OleDbType.Variant));
        Select.Prepare();

        Add = new OleDbCommand(string.Format("Insert Into {0} ({1}) SELECT [a];", Table, NameColumn), Connection);
        Add.Parameters.Add(new OleDbParameter("a", OleDbType.Variant));
        Add.Prepare();
    }

    public Key GetID(Value Name)
    {
        if (Cache.ContainsKey(Name))
        {
            UpdateLastN(Name);
            return Cache[Name];
        }
        Select.Parameters[0].Value = Name;
        object result = Select.ExecuteScalar();

        if (result != null)
        {
            Cache.Add(Name, (Key)result);
            UpdateLastN(Name);
            return (Key)result;
        }
        Add.Parameters[0].Value = Name;
        Add.ExecuteNonQuery();
        return GetID(Name);
    }

    private void UpdateLastN(Value Name)
    {
        // A hit moves the name to the end, so each name appears once and the first is the least
        // recently used.
        LastNEntries.Remove(Name);
        LastNEntries.AddLast(Name);
        // Only a fresh insert grows the cache. With MaxCount 2 and A and B cached, looking up C
        // makes the list A, B, C and the count 3, so A leaves both the list and the cache. The
        // name check keeps the entry just used from being evicted.
        if (Cache.Count > MaxCount)
        {
            if (LastNEntries.First.Value.ToString() != Name.ToString()) Cache.Remove(LastNEntries.First.Value);
            LastNEntries.RemoveFirst();
        }
    }
}

/// <summary>
/// Holds up to 120 players and evicts the least recently used one beyond that.
/// </summary>
public class PlayerLookup : LimitedCachedNamedLookup<string, int>
{
    public PlayerLookup(OleDbConnection Connection)
        : base(120, "Players", "PlayerID", "Player", Connection)
    {
    }
}

public class MapLookup : CachedNamedLookup<string, int>
{
    public MapLookup(OleDbConnection Connection)
        : base("Maps", "MapID", "MapName", Connection)
    {
    }
}


public class PlaylistLookup : CachedNamedLookup<string, int>
{
    public PlaylistLookup(OleDbConnection Connection)
        : base("Playlists", "PlaylistID", "PlaylistName", Connection)
    {
    }
}


public class GameTypeLookup : CachedNamedLookup<string, int>
{
    public GameTypeLookup(OleDbConnection Connection)
        : base("GameTypes", "GameTypeID", "GameType", Connection)
    {
    }
}

/// <summary>
/// Works like CachedNamedLookup, but an insert also fills a second column from Desc. The cache is
/// keyed by name only, so a later call with the same name returns the stored ID whatever Desc is
/// passed.
/// </summary>
public class CachedNameAndDescriptionLookup<Value, Key, Description>
{
    protected OleDbCommand Select;
    protected OleDbCommand Add;
    private Dictionary<Value, Key> Cache = new Dictionary<Value, Key>();

    public CachedNameAndDescriptionLookup(string Table, string IDColumn, string NameColumn, string DescriptionColumn, OleDbConnection Connection)
    {
        Select = new OleDbCommand(string.Format("Select {0} from {1} where {2} = [a];", IDColumn, Table, NameColumn), Connection);
        Select.Parameters.Add(new OleDbParameter("a", OleDbType.Variant));
        Select.Prepare();

        Add = new OleDbCommand(string.Format("Insert Into {0} ({1}, {2}) SELECT [a], [b];", Table, NameColumn, DescriptionColumn), Connection);
        Add.Parameters.Add(new OleDbParameter("a", OleDbType.Variant));
        Add.Parameters.Add(new OleDbParameter("b", OleDbType.Variant));
        Add.Prepare();
    }

    public Key GetID(Value Name, Description Desc)
    {
        if (Cache.ContainsKey(Name))
            return Cache[Name];

        Select.Parameters[0].Value = Name;
        object result = Select.ExecuteScalar();

        if (result != null)
        {
            Cache.Add(Name, (Key)result);
            return (Key)result;
        }
        // String descriptions are cut to 255 characters, so a 300-character description keeps its
        // first 255. Other values, such as the int of FieldStatsLookup, are passed as they are.
        Add.Parameters[0].Value = Name;
        // MAX length in the db is 255 chars :(
        if (Desc.GetType().ToString() == "System.String")
            Add.Parameters[1].Value = Desc.ToString().Substring(0, (Desc.ToString().Length < 255) ? Desc.ToString().Length : 255);
        else
            Add.Parameters[1].Value = Desc;
        Add.ExecuteNonQuery();
        return GetID(Name, Desc);
    }
}

public class WeaponLookup : CachedNameAndDescriptionLookup<string, int, string>
{
    public WeaponLookup(OleDbConnection Connection)
        : base("Weapons", "WeaponID", "WeaponName", "Description", Connection)
    {
    }
}


/// <summary>
/// Each field stat name is stored with the GameTypeID passed on its first insert.
/// </summary>
public class FieldStatsLookup : CachedNameAndDescriptionLookup<string, int, int>
{
    public FieldStatsLookup(OleDbConnection Connection)
        : base("FieldStats", "FieldStatID", "FieldStatName", "GameTypeID", Connection)
    {
    }
}
