-- The archives module's own database objects, in PostgreSQL (loaded after stubs/sqlserver.sql).
SET search_path = dbo, public;

-- Colours
CREATE TABLE IF NOT EXISTS b_color (
    id varchar(50) PRIMARY KEY,
    colorid varchar(50),
    colorname varchar(100),
    states int DEFAULT 0,
    x_price numeric(18, 2),
    d_type int,
    st_colour varchar(100),
    showorder int,
    comment varchar(500),
    colorrgb varchar(50),
    sys_user varchar(50),
    sys_date timestamp
);

-- Pattern shapes
CREATE TABLE IF NOT EXISTS b_shape (
    id varchar(50) PRIMARY KEY,
    shapeid varchar(50),
    name varchar(100),
    states int DEFAULT 0,
    showorder int,
    comment varchar(500),
    used int,
    update_user varchar(50),
    update_time timestamp
);

-- Sizes
CREATE TABLE IF NOT EXISTS b_size (
    id varchar(50) PRIMARY KEY,
    sizeid varchar(50),
    sizename varchar(100),
    states int DEFAULT 0,
    showorder int,
    comment varchar(500),
    adv_nums int,
    used int,
    wav_file_path varchar(500),
    update_user varchar(50),
    update_time timestamp
);

-- Size-group members
CREATE TABLE IF NOT EXISTS b_sizegroups (
    id varchar(50) PRIMARY KEY,
    code varchar(50),
    size_id varchar(50),
    size_help varchar(50),
    pm_nums int,
    rptsize_id varchar(50),
    comment varchar(500),
    update_user varchar(50),
    update_time timestamp
);

-- A style's colours
CREATE TABLE IF NOT EXISTS b_stylesubc (
    id varchar(50) PRIMARY KEY,
    style_id varchar(50),
    color_id varchar(50),
    states int DEFAULT 0,
    image_url varchar(500),
    dj_states int,
    cz_color_id varchar(50),
    comment varchar(500),
    cr_name varchar(50),
    cr_date timestamp,
    update_name varchar(50),
    update_date timestamp
);

-- A style's sizes
CREATE TABLE IF NOT EXISTS b_stylesubs (
    id varchar(50) PRIMARY KEY,
    style_id varchar(50),
    size_id varchar(50),
    states int DEFAULT 0,
    cr_name varchar(50),
    cr_date timestamp,
    update_name varchar(50),
    update_date timestamp
);

-- SKUs
CREATE TABLE IF NOT EXISTS b_clothing (
    id varchar(50) PRIMARY KEY,
    style_id varchar(50),
    color_id varchar(50),
    size_id varchar(50),
    clothingid varchar(100),
    styleid varchar(50),
    colorid varchar(50),
    sizeid varchar(50),
    oldclothing varchar(100),
    oldclothing_id varchar(50),
    rptsize_id varchar(50),
    j_cost numeric(18, 2),
    j_price numeric(18, 2),
    x_price numeric(18, 2),
    pj_price numeric(18, 2),
    px_price numeric(18, 2),
    cr_name varchar(50),
    cr_date timestamp,
    update_name varchar(50),
    update_date timestamp
);
