-- The table StockChart reads, for a real SQL Server install.
CREATE TABLE stockdata (
    stockcode varchar(10) NOT NULL,
    StockTime datetime NOT NULL,
    [Open] float NOT NULL,
    High float NOT NULL,
    Low float NOT NULL,
    [Close] float NOT NULL
);
