-- The empty statistics database that every new database is copied from. The build turns this
-- into CleanStats.mdb (an SQLite file, read through the OleDb stand-in in stubs/OleDb).
-- INT columns read back as Int32, DATETIME as DateTime; the INTEGER ids are auto-numbered.

CREATE TABLE Games (
    GameID INT PRIMARY KEY,
    [Date] DATETIME,
    GameTypeID INT,
    MapID INT,
    PlaylistID INT,
    Duration INT,
    Reliable BOOLEAN,
    ErrorCount INT
);

CREATE TABLE Players (
    PlayerID INTEGER PRIMARY KEY AUTOINCREMENT,
    Player TEXT COLLATE NOCASE UNIQUE,
    LastDownload DATETIME
);

CREATE TABLE PlayerGames (
    GameID INT,
    PlayerID INT,
    Color TEXT,
    Win INT,
    Rank INT,
    Score INT,
    Kills INT,
    Assists INT,
    Deaths INT,
    KillDeathSpread INT,
    Suicides INT,
    Betrayals INT,
    Weapons INT,
    Melee INT,
    Grenades INT,
    Vehicle INT,
    Other INT,
    Headshots INT,
    Contribution DOUBLE,
    Skill DOUBLE,
    PRIMARY KEY (GameID, PlayerID)
);

CREATE TABLE GameMedals (
    GameID INT,
    PlayerID INT,
    MedalID INT,
    MedalCount INT,
    PRIMARY KEY (GameID, PlayerID, MedalID)
);

CREATE TABLE GameKills (
    GameID INT,
    PlayerID INT,
    WeaponID INT,
    KillCount INT,
    WasDestruction BOOLEAN,
    PRIMARY KEY (GameID, PlayerID, WeaponID)
);

CREATE TABLE GamePvP (
    GameID INT,
    PlayerID INT,
    OpponentID INT,
    Kills INT,
    PRIMARY KEY (GameID, PlayerID, OpponentID)
);

CREATE TABLE GameFieldStats (
    GameID INT,
    PlayerID INT,
    FieldStatID INT,
    FieldStatValue INT,
    PRIMARY KEY (GameID, PlayerID, FieldStatID)
);

CREATE TABLE Maps (
    MapID INTEGER PRIMARY KEY AUTOINCREMENT,
    MapName TEXT COLLATE NOCASE UNIQUE
);

CREATE TABLE Playlists (
    PlaylistID INTEGER PRIMARY KEY AUTOINCREMENT,
    PlaylistName TEXT COLLATE NOCASE UNIQUE
);

CREATE TABLE GameTypes (
    GameTypeID INTEGER PRIMARY KEY AUTOINCREMENT,
    GameType TEXT COLLATE NOCASE UNIQUE
);

CREATE TABLE Colors (
    PlayerColor TEXT COLLATE NOCASE PRIMARY KEY,
    ColorTitle TEXT
);

CREATE TABLE Medals (
    MedalID INTEGER PRIMARY KEY AUTOINCREMENT,
    MedalImage TEXT COLLATE NOCASE UNIQUE,
    MedalName TEXT,
    Description TEXT,
    Difficulty DOUBLE
);

CREATE TABLE Weapons (
    WeaponID INTEGER PRIMARY KEY AUTOINCREMENT,
    WeaponName TEXT COLLATE NOCASE UNIQUE,
    Description TEXT
);

CREATE TABLE FieldStats (
    FieldStatID INTEGER PRIMARY KEY AUTOINCREMENT,
    FieldStatName TEXT COLLATE NOCASE UNIQUE,
    GameTypeID INT
);
