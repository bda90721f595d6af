CREATE TABLE MapDetailLevel (
    DetailLevel smallint NOT NULL PRIMARY KEY,
    MinTileX int NOT NULL,
    MaxTileX int NOT NULL,
    MinTileY int NOT NULL,
    MaxTileY int NOT NULL
)
