CREATE TABLE MapTile (
    MapTileX int NOT NULL,
    MapTileY int NOT NULL,
    MapTileDetailLevel smallint NOT NULL,
    MapTileImage image NOT NULL
)
