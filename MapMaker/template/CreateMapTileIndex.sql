CREATE INDEX MapTileIndex ON MapTile (MapTileDetailLevel, MapTileX, MapTileY)
