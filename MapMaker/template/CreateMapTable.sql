CREATE TABLE Map (
    MapName nvarchar(100) NOT NULL,
    MapCenterLongitude numeric(18, 10) NOT NULL,
    MapCenterLatitude numeric(18, 10) NOT NULL
)
