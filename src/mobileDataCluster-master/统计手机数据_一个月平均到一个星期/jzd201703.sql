CREATE TABLE jzd201703 (
    JZ_Number bigint,
    lng float,
    lat float,
    lac varchar(50),
    cid varchar(50)
);
