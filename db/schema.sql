-- The tables and procedures of TelveRa's SQL. Safe to load again: nothing is dropped.
CREATE TABLE IF NOT EXISTS c_user (
    `user` VARCHAR(50) NOT NULL PRIMARY KEY,
    pw VARCHAR(50) NOT NULL,
    phone VARCHAR(20) NOT NULL,
    check_pw VARCHAR(5) NOT NULL DEFAULT 'TRUE',
    cgroup VARCHAR(50),
    department VARCHAR(50),
    gb VARCHAR(50),
    `class` VARCHAR(50)
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE IF NOT EXISTS c_product (
    prodcode VARCHAR(50) NOT NULL PRIMARY KEY,
    prodname VARCHAR(200),
    barcode VARCHAR(50),
    speccode VARCHAR(50),
    shape VARCHAR(50),
    brand VARCHAR(100),
    koreaname VARCHAR(200),
    maincategory VARCHAR(100),
    price INT NOT NULL DEFAULT 0,
    KEY (barcode)
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE IF NOT EXISTS c_stock (
    warehouse VARCHAR(50) NOT NULL,
    prodcode VARCHAR(50) NOT NULL,
    stockdate DATE NOT NULL,
    quantity INT NOT NULL DEFAULT 0,
    PRIMARY KEY (warehouse, prodcode, stockdate)
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE IF NOT EXISTS c_mainlocation (
    warehouse VARCHAR(50) NOT NULL,
    location VARCHAR(50) NOT NULL,
    leader1 VARCHAR(50),
    leader2 VARCHAR(50),
    complete1 INT NOT NULL DEFAULT 0,
    complete2 INT NOT NULL DEFAULT 0,
    PRIMARY KEY (warehouse, location)
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE IF NOT EXISTS seni_inven_1_2 (
    idx INT AUTO_INCREMENT PRIMARY KEY,
    num_gb INT NOT NULL,
    location VARCHAR(50) NOT NULL,
    prodcode VARCHAR(50) NOT NULL,
    quantity INT NOT NULL,
    `user` VARCHAR(50),
    warehouse VARCHAR(50) NOT NULL,
    wdate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE IF NOT EXISTS seni_inven_3 (
    idx INT AUTO_INCREMENT PRIMARY KEY,
    location VARCHAR(50) NOT NULL,
    prodcode VARCHAR(50),
    q1 INT, user1 VARCHAR(50),
    q2 INT, user2 VARCHAR(50),
    q3 INT, user3 VARCHAR(50),
    q4 INT NULL, user4 VARCHAR(50) NULL,
    warehouse VARCHAR(50) NOT NULL,
    wdate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE IF NOT EXISTS seni_inven_4 (
    idx INT AUTO_INCREMENT PRIMARY KEY,
    prodcode VARCHAR(50) NOT NULL,
    systemq INT NOT NULL DEFAULT 0,
    quantity INT NULL,
    q3 INT NOT NULL DEFAULT 0,
    def4 INT NOT NULL DEFAULT 0,
    def4cost INT NOT NULL DEFAULT 0,
    `user` VARCHAR(50) NULL,
    warehouse VARCHAR(50) NOT NULL,
    wdate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE IF NOT EXISTS seni_loglist (
    idx INT AUTO_INCREMENT PRIMARY KEY,
    wdate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    action VARCHAR(20),
    tablename VARCHAR(50),
    number INT,
    location VARCHAR(50),
    prodcode VARCHAR(50),
    quantity VARCHAR(20),
    `user` VARCHAR(50),
    warehouse VARCHAR(50)
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE IF NOT EXISTS app_log (
    idx INT AUTO_INCREMENT PRIMARY KEY,
    wdate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    page VARCHAR(255),
    message TEXT,
    `user` VARCHAR(50),
    department VARCHAR(50)
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE IF NOT EXISTS `0_app_init` (
    AppName VARCHAR(50) NOT NULL PRIMARY KEY,
    ServerName VARCHAR(50),
    Version VARCHAR(20) NOT NULL,
    OTAURL VARCHAR(255),
    ExtStr VARCHAR(255)
) DEFAULT CHARSET = utf8mb4;

INSERT IGNORE INTO `0_app_init` (AppName, ServerName, Version, OTAURL, ExtStr)
VALUES ('TelveRa', 'localhost', '2.1.1', 'https://telvera.example/TelveRa.apk', 'https://telvera.example/images/');

DELIMITER //

-- SeNi_Login: the user a with password b. ChangePW: user b's password becomes a.
CREATE OR REPLACE PROCEDURE App_Login(IN p_mode VARCHAR(20), IN p_a VARCHAR(50), IN p_b VARCHAR(50), IN p_c VARCHAR(50), IN p_d VARCHAR(50))
BEGIN
    IF p_mode = 'SeNi_Login' THEN
        SELECT `user`, phone, pw, check_pw, cgroup, department, gb, `class` FROM c_user WHERE `user` = p_a AND pw = p_b;
    ELSEIF p_mode = 'ChangePW' THEN
        UPDATE c_user SET pw = p_a, check_pw = 'FALSE' WHERE `user` = p_b;
    END IF;
END //

-- How many products have system stock in the store on the day (each product's latest row) and their total.
CREATE OR REPLACE PROCEDURE seni_pro_prodsu(IN p_wh VARCHAR(50), IN p_wdate DATE)
BEGIN
    SELECT COUNT(*) AS cnt, IFNULL(SUM(s.quantity), 0) AS main_q
    FROM c_stock s
    JOIN (SELECT prodcode, MAX(stockdate) AS stockdate FROM c_stock WHERE warehouse = p_wh AND stockdate <= p_wdate GROUP BY prodcode) m
      ON s.prodcode = m.prodcode AND s.stockdate = m.stockdate
    WHERE s.warehouse = p_wh AND s.quantity <> 0;
END //

DELIMITER ;
