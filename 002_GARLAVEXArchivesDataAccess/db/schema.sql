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
    stylecolor varchar(100),
    image_url varchar(500),
    dj_states int,
    cz_color_id varchar(50),
    comment varchar(500),
    sys_user varchar(50),
    sys_date timestamp,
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
    sys_user varchar(50),
    sys_date timestamp,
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

-- New ids, one per call (and per row): 19 digits, text.
CREATE SEQUENCE IF NOT EXISTS seq_newid;
CREATE OR REPLACE FUNCTION func_newid() RETURNS varchar LANGUAGE sql VOLATILE
    AS $$SELECT (4000000000000000000 + nextval('dbo.seq_newid'))::varchar$$;
CREATE OR REPLACE FUNCTION func_id() RETURNS varchar LANGUAGE sql VOLATILE AS 'SELECT dbo.func_newid()';

-- Size groups
CREATE TABLE IF NOT EXISTS b_sizegroup (
    id varchar(50) PRIMARY KEY,
    code varchar(50),
    name varchar(100),
    states int DEFAULT 0,
    showorder int,
    comment varchar(500),
    sizes varchar(1000),
    used int,
    update_user varchar(50),
    update_time timestamp
);

-- Label groups
CREATE TABLE IF NOT EXISTS b_labelgroup (
    id varchar(50) PRIMARY KEY,
    name varchar(100),
    states int DEFAULT 0,
    _states int,
    d_type int,
    showorder int,
    comment varchar(500),
    updator varchar(50),
    d_updated timestamp
);

-- Lookup categories
CREATE TABLE IF NOT EXISTS b_look (
    id varchar(50) PRIMARY KEY,
    code int,
    name varchar(100),
    states int DEFAULT 0,
    _states int,
    showorder int,
    comment varchar(500),
    updator varchar(50),
    d_updated timestamp
);

-- Lookup entries (brands are code 1000, payment methods code 2001)
CREATE TABLE IF NOT EXISTS b_looksub (
    id varchar(50) PRIMARY KEY,
    code varchar(50),
    lookid varchar(50),
    name varchar(100),
    states int DEFAULT 0,
    _states int,
    showorder int,
    value_str varchar(500),
    value_int int,
    value_float numeric(18, 4),
    value_date timestamp,
    value_bit int,
    by_default int,
    by_filter int,
    by_shortcut varchar(10),
    bysys int,
    by_set int,
    byout int,
    by_set2 int,
    by_set3 int,
    by_not_vsb int,
    byfcalc int,
    byfacc int,
    d_type int,
    comment varchar(500),
    updator varchar(50),
    d_updated timestamp,
    username varchar(50),
    opdate timestamp,
    cr_name varchar(50),
    cr_date timestamp,
    update_name varchar(50),
    update_date timestamp
);

-- The default entry of each lookup code
CREATE TABLE IF NOT EXISTS b_lookdef (
    code varchar(50) PRIMARY KEY,
    default_look_id varchar(50),
    default_code varchar(50),
    default_value varchar(100)
);

-- Payment methods, and the built-in ones (cash is 2001)
CREATE OR REPLACE VIEW view_skfs AS SELECT * FROM b_looksub WHERE code = '2001';
CREATE OR REPLACE VIEW view_skfs_sys (code, name, byout) AS VALUES
    ('2001', '现金', 0), ('2002', '微信支付', 0), ('2003', '支付宝', 0), ('2004', '刷卡支付', 0),
    ('2005', '储值支付', 0), ('2006', '储值抵扣', 0), ('2007', '优惠券', 0), ('2008', '促销优惠', 0),
    ('2009', '订金支付', 0), ('2010', '积分抵扣', 0), ('2011', '抹零', 0), ('2012', '商场促销', 0);

-- Extended style-attribute definitions
CREATE TABLE IF NOT EXISTS b_styleattrset (
    id varchar(50) PRIMARY KEY DEFAULT dbo.func_id(),
    sys int,
    code varchar(50),
    name varchar(50) NOT NULL,
    d_type varchar(50),
    d_size text,
    d_text text,
    d_defval text,
    showorder int,
    states int DEFAULT 0,
    comment text,
    cr_name varchar(50),
    cr_date timestamp,
    up_name varchar(50),
    up_date timestamp
);

-- Field rules per table code: editable, visible, not null
CREATE TABLE IF NOT EXISTS s_tabledit (
    id varchar(50) PRIMARY KEY,
    code int,
    fieldname varchar(100),
    byedit int,
    byvisible int,
    bynotnull int,
    cr_name varchar(50),
    cr_date timestamp,
    update_name varchar(50),
    update_date timestamp
);

-- The signed-in users' data rights: which suppliers, styles, depots and merchants each may see
CREATE TABLE IF NOT EXISTS plat_user_data (
    user_id varchar(50),
    data_type varchar(20),
    data_id varchar(50),
    PRIMARY KEY (user_id, data_type, data_id)
);

-- System parameters: each row's params_value is a JSON object keyed by P-code
CREATE TABLE IF NOT EXISTS s_sysparams (
    code int PRIMARY KEY,
    params_value text
);

-- Suppliers
CREATE TABLE IF NOT EXISTS b_supplier (
    id varchar(50) PRIMARY KEY,
    supplierid varchar(50),
    s_name varchar(100),
    f_name varchar(200),
    helpid varchar(50),
    states int DEFAULT 0,
    st_area varchar(100),
    st_phone varchar(50),
    st_tel varchar(50),
    st_fax varchar(50),
    st_add varchar(200),
    st_bank varchar(100),
    st_lx_name varchar(50),
    st_type varchar(50),
    st_mail varchar(100),
    st_bank_name varchar(100),
    st_bank_account varchar(100),
    st_scale varchar(50),
    st_acc_name varchar(100),
    st_draw_bill varchar(50),
    comment varchar(500),
    cr_name varchar(50),
    cr_date timestamp,
    edited_by varchar(50),
    edited_at timestamp
);

-- SMS platform settings and their parameters
CREATE TABLE IF NOT EXISTS u_smsparam (
    id varchar(50) PRIMARY KEY,
    d_type int,
    accesskeyid varchar(200),
    accesskeysecret varchar(200),
    signname varchar(100),
    templatecode varchar(100),
    cr_name varchar(50),
    cr_date timestamp,
    up_name varchar(50),
    up_date timestamp
);
CREATE TABLE IF NOT EXISTS u_smsparamsub (
    id varchar(50) PRIMARY KEY,
    code varchar(50),
    param_name varchar(100),
    comment varchar(500),
    cr_name varchar(50),
    cr_date timestamp,
    up_name varchar(50),
    up_date timestamp
);

-- Form plug-in buttons
CREATE TABLE IF NOT EXISTS s_formplugin (
    id varchar(50) PRIMARY KEY,
    formtype int,
    code varchar(50),
    states int DEFAULT 0,
    name varchar(100),
    form_pos varchar(50),
    button_type varchar(50),
    param_type varchar(50),
    param_url varchar(500),
    form_states varchar(50),
    showorder int,
    comment varchar(500)
);

-- The platform's master database: the background API queue
CREATE SCHEMA IF NOT EXISTS master;
CREATE TABLE IF NOT EXISTS master.plat_api_queue (
    id varchar(50) PRIMARY KEY,
    code varchar(50),
    states int,
    comment varchar(500),
    api_code varchar(200),
    api_params text,
    s_week_1 int, s_week_2 int, s_week_3 int, s_week_4 int, s_week_5 int, s_week_6 int, s_week_7 int,
    run_order int,
    run_type int,
    run_type_name varchar(50),
    run_type_txt varchar(200),
    run_time varchar(20),
    run_interval varchar(20),
    run_interval_unit int,
    run_interval_unit_name varchar(20),
    run_beg_date timestamp,
    run_end_date timestamp,
    run_beg_time varchar(20),
    run_end_time varchar(20),
    run_count int,
    run_states int,
    last_run_date timestamp,
    last_run_states varchar(100),
    sys_user varchar(50),
    sys_date timestamp,
    s_type int,
    s_day varchar(100),
    d_type int
);

-- Styles
CREATE TABLE IF NOT EXISTS b_style (
    id varchar(50) PRIMARY KEY,
    styleid varchar(50),
    s_name varchar(200),
    helpid varchar(50),
    states int DEFAULT 0,
    state int,
    sub_id int,
    brand_id varchar(50),
    rptsizegrp_id varchar(50),
    supplier_id varchar(50),
    st_brand varchar(100),
    st_year varchar(100),
    st_month varchar(100),
    st_dl varchar(100),
    st_xl varchar(100),
    st_cloth varchar(100),
    st_xz varchar(100),
    st_type varchar(100),
    st_sex varchar(100),
    st_pitch varchar(100),
    st_patern varchar(100),
    st_bd varchar(100),
    st_selltype varchar(100),
    st_form varchar(100),
    st_stylist varchar(100),
    st_price varchar(100),
    st_material varchar(100),
    style_label varchar(100),
    st_template varchar(100),
    st_element varchar(100),
    st_colour varchar(100),
    st_clothlen varchar(100),
    st_outside varchar(100),
    st_thickness varchar(100),
    st_dh_month varchar(100),
    st_dh_type varchar(100),
    st_dh_date varchar(100),
    st_attribute varchar(100),
    st_color_system varchar(100),
    st_color_block varchar(100),
    st_buyer varchar(100),
    st_ages varchar(100),
    st_mbtype varchar(100),
    st_sell_label varchar(100),
    st_produces varchar(100),
    st_sup_stycode varchar(100),
    st_sup_styprice varchar(100),
    st_sup_stydis varchar(100),
    st_sup_stycard varchar(100),
    st_weight varchar(100),
    st_deser varchar(100),
    st_htdate varchar(100),
    st_supplier1 varchar(100),
    st_supplier2 varchar(100),
    st_supplier3 varchar(100),
    st_supplier4 varchar(100),
    j_price numeric(18, 2),
    x_price numeric(18, 2),
    pj_price numeric(18, 2),
    px_price numeric(18, 2),
    j_cost numeric(18, 2),
    h_cost numeric(18, 2),
    k_price numeric(18, 2),
    unit varchar(20),
    comment varchar(500),
    image_url varchar(500),
    st_ec1 int,
    st_ec2 int,
    st_ec3 int,
    ec_next_set int,
    stock_share_flag int,
    by_notbi_sync int,
    st_no_back int,
    st_wl int,
    cr_name varchar(50),
    cr_date timestamp,
    update_name varchar(50),
    update_date timestamp
);

-- A style's value for each attribute category
CREATE TABLE IF NOT EXISTS b_styleattr (
    style_id varchar(50),
    look_id varchar(50),
    looksub_id varchar(50),
    cr_name varchar(50),
    cr_date timestamp,
    update_name varchar(50),
    update_date timestamp,
    PRIMARY KEY (style_id, look_id)
);

-- A style's images by slot
CREATE TABLE IF NOT EXISTS b_styleimage (
    style_id varchar(50),
    image_index int,
    image_url varchar(500),
    style_code varchar(50),
    cr_name varchar(50),
    cr_date timestamp
);

-- A style's and a SKU's tag-label values
CREATE TABLE IF NOT EXISTS b_style_tmlabel (
    style_id varchar(50) PRIMARY KEY,
    createname varchar(50),
    cdate timestamp,
    meditname varchar(50),
    mdate timestamp,
    cr_name varchar(50),
    cr_date timestamp
);
CREATE TABLE IF NOT EXISTS b_clothing_tmlabel (
    clothing_id varchar(50) PRIMARY KEY,
    cr_name varchar(50),
    cr_date timestamp
);

-- The 50 label columns (label_1 … label_50) of the style and SKU tag-label tables
DO $$
BEGIN
    FOR n IN 1..50 LOOP
        EXECUTE format('ALTER TABLE dbo.b_style_tmlabel ADD COLUMN IF NOT EXISTS label_%s varchar(200)', n);
        EXECUTE format('ALTER TABLE dbo.b_clothing_tmlabel ADD COLUMN IF NOT EXISTS label_%s varchar(200)', n);
    END LOOP;
END $$;

-- Style prices: per-depot sell prices and the price-change log
CREATE TABLE IF NOT EXISTS b_style_sellprice (
    style_id varchar(50),
    depot_id varchar(50),
    s_price numeric(18, 2)
);
CREATE TABLE IF NOT EXISTS b_style_price_log (
    xuhao serial PRIMARY KEY,
    style_id varchar(50),
    old_jcost numeric(18, 2), old_hcost numeric(18, 2), old_jprice numeric(18, 2), old_xprice numeric(18, 2),
    old_pjprice numeric(18, 2), old_pxprice numeric(18, 2), old_kprice numeric(18, 2),
    new_jcost numeric(18, 2), new_hcost numeric(18, 2), new_jprice numeric(18, 2), new_xprice numeric(18, 2),
    new_pjprice numeric(18, 2), new_pxprice numeric(18, 2), new_kprice numeric(18, 2),
    cr_name varchar(50),
    cr_date timestamp
);
-- The code keeps no price log itself: a change of any of a style's seven prices writes one row, with the old and
-- new values, the style's update_name and the time
CREATE OR REPLACE FUNCTION log_style_price() RETURNS trigger LANGUAGE plpgsql AS $$
BEGIN
    INSERT INTO b_style_price_log (style_id, old_jcost, old_hcost, old_jprice, old_xprice, old_pjprice, old_pxprice, old_kprice,
        new_jcost, new_hcost, new_jprice, new_xprice, new_pjprice, new_pxprice, new_kprice, cr_name, cr_date)
    VALUES (NEW.id, OLD.j_cost, OLD.h_cost, OLD.j_price, OLD.x_price, OLD.pj_price, OLD.px_price, OLD.k_price,
        NEW.j_cost, NEW.h_cost, NEW.j_price, NEW.x_price, NEW.pj_price, NEW.px_price, NEW.k_price, NEW.update_name, localtimestamp);
    RETURN NEW;
END $$;
CREATE OR REPLACE TRIGGER b_style_price_log AFTER UPDATE ON b_style FOR EACH ROW
    WHEN ((OLD.j_cost, OLD.h_cost, OLD.j_price, OLD.x_price, OLD.pj_price, OLD.px_price, OLD.k_price)
        IS DISTINCT FROM (NEW.j_cost, NEW.h_cost, NEW.j_price, NEW.x_price, NEW.pj_price, NEW.px_price, NEW.k_price))
    EXECUTE FUNCTION log_style_price();

-- Barcodes of the SKUs
CREATE TABLE IF NOT EXISTS b_clothingsub (
    id varchar(50) PRIMARY KEY DEFAULT dbo.func_newid(),
    tmid varchar(100),
    code varchar(50),
    clothingid varchar(100),
    styleid varchar(50),
    colorid varchar(50),
    sizeid varchar(50),
    states int,
    update_date timestamp
);

-- Stock per depot and SKU
CREATE TABLE IF NOT EXISTS b_stock (
    depot_id varchar(50),
    clothing_id varchar(50),
    k_num int,
    PRIMARY KEY (depot_id, clothing_id)
);
CREATE OR REPLACE VIEW view_b_stock AS SELECT depot_id, clothing_id, k_num FROM b_stock;

-- The brands each user may see
CREATE TABLE IF NOT EXISTS plat_user_brand (
    user_id varchar(50),
    brand_id varchar(50),
    PRIMARY KEY (user_id, brand_id)
);

-- Brands are the enabled lookup entries of code 1000
CREATE OR REPLACE VIEW view_brand AS SELECT id, name FROM b_looksub WHERE code = '1000' AND states = 1;

-- The b_style column that holds each style attribute, by its lookup code and its name (the brand, 1000, is
-- handled apart where it is copied)
CREATE OR REPLACE VIEW view_style_type (look_code, field_name, name) AS VALUES
    ('1000', 'st_brand', '品牌'), ('1001', 'st_year', '款式年份'), ('1002', 'st_month', '款式季节'),
    ('1003', 'st_dl', '款式大类'), ('1004', 'st_xl', '款式小类'), ('1007', 'st_type', '款式种类'),
    ('1017', 'st_price', '价格带'), ('1032', 'st_color_system', '色系');

-- Storage locations (seats) of the warehouses
CREATE TABLE IF NOT EXISTS b_seat (
    id varchar(50) PRIMARY KEY,
    depot_id varchar(50),
    seatid varchar(50),
    states int DEFAULT 0,
    maxnums int,
    cubnums int,
    comment varchar(500),
    expired int,
    creator varchar(50),
    gentime timestamp,
    updator varchar(50),
    cr_name varchar(50),
    cr_date timestamp
);

-- The default seat of a style (and of a style colour) in a depot, and the seats of each
CREATE TABLE IF NOT EXISTS b_seatstyle (
    id varchar(50) PRIMARY KEY,
    depot_id varchar(50),
    style_id varchar(50),
    defseat_id varchar(50),
    defseatnums int,
    creator varchar(50),
    gentime timestamp,
    updator varchar(50),
    cr_name varchar(50),
    cr_date timestamp
);
CREATE TABLE IF NOT EXISTS b_seatstylec (
    id varchar(50) PRIMARY KEY,
    depot_id varchar(50),
    style_id varchar(50),
    color_id varchar(50),
    defseat_id varchar(50),
    defseatnums int,
    creator varchar(50),
    gentime timestamp,
    updator varchar(50),
    cr_name varchar(50),
    cr_date timestamp
);
CREATE TABLE IF NOT EXISTS b_seatstylesub (
    id varchar(50) PRIMARY KEY,
    code varchar(50),
    seat_id varchar(50),
    seatnums int,
    creator varchar(50),
    gentime timestamp,
    updator varchar(50),
    cr_name varchar(50),
    cr_date timestamp
);
CREATE TABLE IF NOT EXISTS b_seatstylecsub (LIKE b_seatstylesub INCLUDING ALL);

-- Work tables that outlive a request (@@temptable)
CREATE SCHEMA IF NOT EXISTS tempdb;

-- Refuses, with an error, a change to a style (is_style 1), a style colour (2) or a style size (3)
-- whose SKUs have stock or appear in a document.
CREATE OR REPLACE FUNCTION proc_check_stylestates(p_style_id text, p_color_id text, p_size_id text, p_is_style text)
RETURNS void LANGUAGE plpgsql AS $$
DECLARE
    t text;
    used boolean;
BEGIN
    FOREACH t IN ARRAY ARRAY['b_stock', 'u_indentsub', 'u_plansub', 'u_indepotplansub', 'u_indepotsub', 'u_outdepotplansub',
        'u_outdepotsub', 'u_quotasub', 'u_sellsub', 'u_outindentsqsub', 'u_outindentsetsub', 'u_moveplansub', 'u_movesub', 'u_msellsub'] LOOP
        CONTINUE WHEN to_regclass('dbo.' || t) IS NULL;
        EXECUTE format('SELECT EXISTS(SELECT 1 FROM dbo.%I d JOIN dbo.b_clothing c ON c.id = d.clothing_id
            WHERE c.style_id = $1 AND ($4 <> ''2'' OR c.color_id = $2) AND ($4 <> ''3'' OR c.size_id = $3)%s)',
            t, CASE WHEN t = 'b_stock' THEN ' AND d.k_num <> 0' ELSE '' END)
            INTO used USING p_style_id, p_color_id, p_size_id, p_is_style;
        IF used THEN
            RAISE EXCEPTION '款式已有库存或单据，不允许此操作！';
        END IF;
    END LOOP;
END $$;

-- Settlement parties
CREATE TABLE IF NOT EXISTS b_merchant (
    id varchar(50) PRIMARY KEY,
    states int DEFAULT 0,
    merchantid varchar(200),
    s_name varchar(200),
    f_name varchar(200),
    helpid varchar(200),
    parentid varchar(200),
    setdepot_id varchar(200),
    getdepot_id varchar(200),
    st_area varchar(200),
    st_province varchar(200),
    st_city varchar(200),
    st_district varchar(200),
    st_lx_name varchar(200),
    st_phone varchar(200),
    st_tel varchar(200),
    st_fax varchar(200),
    st_mail varchar(200),
    st_number varchar(200),
    st_add varchar(200),
    st_bank varchar(200),
    comment varchar(200),
    back_control_type varchar(200),
    fdept_id varchar(200),
    op_user varchar(200),
    update_user varchar(200),
    p_xysums numeric(18, 4),
    p_djsums numeric(18, 4),
    p_pzsums numeric(18, 4),
    p_pfsums numeric(18, 4),
    p_fhsums numeric(18, 4),
    p_sphksums numeric(18, 4),
    p_dh_backrate numeric(18, 4),
    p_bh_backrate numeric(18, 4),
    p_ph_backrate numeric(18, 4),
    p_dx_backrate numeric(18, 4),
    p_md_backrate numeric(18, 4),
    djkj_scale numeric(18, 4),
    m_type int,
    s_type int,
    by_back_control int,
    p_zb_set int,
    p_wt_th int,
    p_lk_kc int,
    p_th_day int,
    zmlockdate timestamp,
    op_date timestamp,
    update_time timestamp,
    p_pfdate timestamp,
    p_fhdate timestamp,
    p_htbegdate timestamp,
    p_htenddate timestamp
);

-- Depots (stores and warehouses) and their stock limits
CREATE TABLE IF NOT EXISTS b_depot (
    id varchar(50) PRIMARY KEY,
    states int DEFAULT 0,
    paramjson text,
    depotid varchar(200),
    s_name varchar(200),
    f_name varchar(200),
    merchant_id varchar(200),
    parentid varchar(200),
    helpid varchar(200),
    st_area varchar(200),
    st_province varchar(200),
    st_city varchar(200),
    st_district varchar(200),
    st_lx_name varchar(200),
    st_phone varchar(200),
    st_tel varchar(200),
    st_fax varchar(200),
    st_number varchar(200),
    st_add varchar(200),
    st_bank varchar(200),
    comment varchar(200),
    st_longitude varchar(200),
    st_latitude varchar(200),
    st_sale_name varchar(200),
    st_depotclassify varchar(200),
    st_commissioner varchar(200),
    st_level varchar(200),
    st_mail varchar(200),
    st_sup_area varchar(200),
    st_take varchar(200),
    st_floor varchar(200),
    st_floor_manager varchar(200),
    st_container_type varchar(200),
    st_buss_circle varchar(200),
    st_store_code varchar(200),
    st_finan_code varchar(200),
    st_bank_name varchar(200),
    st_bank_account varchar(200),
    st_rent_mode varchar(200),
    st_exp_comment varchar(200),
    ec_depotid varchar(200),
    ec_vs_depotid varchar(200),
    st_sale_begdate varchar(200),
    st_sale_enddate varchar(200),
    st_entry_date varchar(200),
    st_take_date varchar(200),
    st_contract_bgdate varchar(200),
    st_contract_eddate varchar(200),
    creator varchar(200),
    modifier varchar(200),
    st_depotarea numeric(18, 4),
    st_proportion numeric(18, 4),
    st_disp_num numeric(18, 4),
    st_shop_scale numeric(18, 4),
    st_shop_bdsums numeric(18, 4),
    st_buss_empcount numeric(18, 4),
    st_hydropower_sums numeric(18, 4),
    st_rent_sums numeric(18, 4),
    st_bond_sums numeric(18, 4),
    ec_stock_scale numeric(18, 4),
    safe_num numeric(18, 4),
    ec_vs_scale numeric(18, 4),
    p_dh_backrate numeric(18, 4),
    p_bh_backrate numeric(18, 4),
    p_ph_backrate numeric(18, 4),
    p_dx_backrate numeric(18, 4),
    p_md_backrate numeric(18, 4),
    d_type int,
    ls_count int,
    wms_depot_set int,
    ec_depot_set int,
    ec_stock_set int,
    ec_vs_set int,
    ec_next_set int,
    ec_next_stock int,
    stock_share_flag int,
    no_retail_next int,
    zmlockdate timestamp,
    creationdate timestamp,
    modifieddate timestamp
);
CREATE TABLE IF NOT EXISTS b_depot_params (
    depot_id varchar(50) PRIMARY KEY,
    p_max_kc_num int,
    p_max_kc_sum numeric(18, 2),
    update_name varchar(50),
    update_date timestamp
);

-- Depot types
CREATE OR REPLACE VIEW view_dptype (d_type, typename) AS VALUES (0, '店铺'), (1, '仓库');

-- The depot parameters a depot's paramjson holds, with their defaults
CREATE TABLE IF NOT EXISTS s_depot_params_register (
    fieldname varchar(100) PRIMARY KEY,
    defaultvalue text
);

-- Platform users
CREATE TABLE IF NOT EXISTS plat_user (
    id varchar(50) PRIMARY KEY,
    depot_id varchar(50),
    depotid varchar(50),
    weixin_openid varchar(100)
);

-- A settlement party's discounts per brand, their history, and its parameter-change log
CREATE TABLE IF NOT EXISTS b_merchantdis (
    id varchar(50) PRIMARY KEY,
    code varchar(50),
    brand_id varchar(50),
    p_dh_dis numeric(18, 4), p_bh_dis numeric(18, 4), p_ph_dis numeric(18, 4), p_dx_dis numeric(18, 4), p_md_dis numeric(18, 4),
    p_th_day int,
    p_dh_backrate numeric(18, 4), p_bh_backrate numeric(18, 4), p_ph_backrate numeric(18, 4), p_dx_backrate numeric(18, 4), p_md_backrate numeric(18, 4),
    cr_name varchar(50),
    cr_date timestamp,
    update_name varchar(50),
    update_date timestamp
);
CREATE TABLE IF NOT EXISTS b_merchantdis_log (
    history_id varchar(50) PRIMARY KEY,
    opttype int,
    code varchar(50),
    brand_id varchar(50),
    p_dh_dis numeric(18, 4), p_bh_dis numeric(18, 4), p_ph_dis numeric(18, 4), p_dx_dis numeric(18, 4), p_md_dis numeric(18, 4),
    update_time timestamp,
    update_user varchar(50)
);
CREATE TABLE IF NOT EXISTS b_merchantlog (
    history_id varchar(50) PRIMARY KEY,
    code varchar(50),
    d_type int,
    boxid varchar(50),
    p_zb_set int,
    p_wt_th int,
    p_lk_kc int,
    p_th_day int,
    p_xysums numeric(18, 4),
    p_djsums numeric(18, 4),
    p_pzsums numeric(18, 4),
    p_pfsums numeric(18, 4),
    p_fhsums numeric(18, 4),
    p_sphksums numeric(18, 4),
    p_dh_backrate numeric(18, 4),
    p_bh_backrate numeric(18, 4),
    p_ph_backrate numeric(18, 4),
    p_dx_backrate numeric(18, 4),
    p_md_backrate numeric(18, 4),
    p_pfdate timestamp,
    p_fhdate timestamp,
    p_htbegdate timestamp,
    p_htenddate timestamp,
    comment varchar(500),
    update_user varchar(50),
    update_time timestamp
);

-- Quotas of the settlement parties
CREATE TABLE IF NOT EXISTS u_quota_sp (
    id varchar(50) PRIMARY KEY,
    merchant_id varchar(50),
    by_sell int,
    sqsums numeric(18, 2),
    d_type int,
    chk_sure int,
    end_date timestamp
);

-- Sales staff and their depot moves
CREATE TABLE IF NOT EXISTS b_employe (
    id varchar(50) PRIMARY KEY,
    code varchar(50),
    name varchar(100),
    depot_id varchar(50),
    states int DEFAULT 0,
    _states int,
    helpid varchar(50), st_sex varchar(20), st_dut varchar(50), st_num varchar(50), st_phone varchar(50), st_sacle varchar(50),
    st_birthday timestamp, st_entry timestamp, st_leave timestamp,
    st_area varchar(200), st_address varchar(200), st_work varchar(100),
    bytake int,
    image_url varchar(500),
    comment varchar(500),
    password varchar(100),
    guid varchar(50),
    ec_vs_set int,
    ec_next_set int,
    user_id varchar(50),
    weixin_openid varchar(100),
    updator varchar(50),
    d_updated timestamp
);
CREATE TABLE IF NOT EXISTS b_employedpt (
    id varchar(50) PRIMARY KEY,
    states int,
    code varchar(50),
    depot_id varchar(50),
    cr_name varchar(50),
    cr_date timestamp
);

-- Retail and sell price bills, their depots and styles
CREATE TABLE IF NOT EXISTS u_retailpricefollow (
    id varchar(50) PRIMARY KEY,
    code varchar(100),
    bill varchar(100),
    states int,
    d_type int,
    selltype varchar(100),
    set_date timestamp,
    set_text varchar(300),
    cr_name varchar(100),
    cr_date timestamp,
    chk_sure int,
    chk_user varchar(100),
    chk_name varchar(100),
    chk_date timestamp,
    chk_comment varchar(300),
    sure int,
    sure_user varchar(100),
    sure_name varchar(100),
    sure_date timestamp,
    sure_comment varchar(300),
    comment varchar(300),
    update_name varchar(100),
    update_date timestamp
);
CREATE TABLE IF NOT EXISTS u_retailpricefollowdpt (id varchar(50) PRIMARY KEY, code varchar(50), depot_id varchar(50));
CREATE TABLE IF NOT EXISTS u_retailpricefollowsub (
    id varchar(50) PRIMARY KEY,
    code varchar(50),
    style_id varchar(50),
    color_id varchar(50),
    j_price numeric(18, 2),
    x_price numeric(18, 2),
    discount numeric(18, 4),
    s_price numeric(18, 2),
    update_name varchar(100),
    update_date timestamp
);
CREATE TABLE IF NOT EXISTS u_sellpricefollow (LIKE u_retailpricefollow INCLUDING ALL);
CREATE TABLE IF NOT EXISTS u_sellpricefollowdpt (id varchar(50) PRIMARY KEY, code varchar(50), depot_id varchar(50));
CREATE TABLE IF NOT EXISTS u_sellpricefollowsub (
    id varchar(50) PRIMARY KEY,
    code varchar(50),
    style_id varchar(50),
    j_price numeric(18, 2),
    x_price numeric(18, 2),
    discount numeric(18, 4),
    s_price numeric(18, 2),
    update_name varchar(100),
    update_date timestamp
);

-- The prices that follow from posted price bills, per kind (0 retail, 1 sell), depot and style
CREATE TABLE IF NOT EXISTS s_followpricesty (
    d_type int,
    depot_id varchar(50),
    style_id varchar(50),
    begdate timestamp,
    enddate timestamp,
    j_price numeric(18, 2),
    x_price numeric(18, 2),
    discount numeric(18, 4),
    s_price numeric(18, 2),
    code varchar(50),
    cr_name varchar(50),
    cr_date timestamp,
    PRIMARY KEY (d_type, depot_id, style_id)
);

-- The last serial of each bill-number prefix (type, user, day)
CREATE TABLE IF NOT EXISTS s_billno (
    prefix varchar(100) PRIMARY KEY,
    num int
);

-- National (GB) trace codes of the SKUs
CREATE TABLE IF NOT EXISTS b_clothing_th (
    clothing_id varchar(50),
    th_code varchar(50),
    new_id varchar(50),
    editor varchar(50),
    edit_time timestamp
);

-- The style-number coding scheme: its layers and their nodes
CREATE TABLE IF NOT EXISTS b_stynumber (
    id varchar(50) PRIMARY KEY,
    code int,
    num_type int,
    num_value varchar(100),
    num_join varchar(50),
    number varchar(50),
    cr_name varchar(50),
    cr_date timestamp
);
CREATE TABLE IF NOT EXISTS b_stynum_code (
    num_id varchar(50) PRIMARY KEY,
    parent_id varchar(50),
    look_code varchar(50),
    cz_id varchar(50),
    num_value varchar(200),
    num_type int,
    cr_name varchar(50),
    cr_date timestamp
);

-- Style tag-label fields
CREATE TABLE IF NOT EXISTS b_style_tmlabelset (
    id varchar(50) PRIMARY KEY,
    fixed int,
    boxid int,
    field varchar(50),
    fieldlabel varchar(100),
    states int DEFAULT 0
);

-- Style-colour pairing cards: the main style colours and their paired style colours
CREATE TABLE IF NOT EXISTS b_stylematch (
    id varchar(50) PRIMARY KEY,
    states int,
    style_id varchar(50),
    color_id varchar(50),
    cr_name varchar(50),
    cr_date timestamp
);
CREATE TABLE IF NOT EXISTS b_stylematchsub (
    id varchar(50) PRIMARY KEY,
    states int,
    code varchar(50),
    style_id varchar(50),
    color_id varchar(50)
);

-- Setting rows the jobs read: 1001 the GB trace codes (enterprise prefix, last and highest serial) and
-- announcing applied styles; 1002 staff-code numbering, the seat save mode, repeated merchant help codes;
-- 1009 hiding staff who left from store users
INSERT INTO s_sysparams (code, params_value) VALUES
    (1001, '{"P1001010":0,"P1001011":0,"P1001012":9999,"P1001100":false}'),
    (1002, '{"P1002007":false,"P1002110":"覆盖当前仓位","P1002111":false}'),
    (1009, '{"P1009026":false}')
ON CONFLICT (code) DO NOTHING;

-- Packing boxes and their lines, the boxes used by documents, and print records
CREATE TABLE IF NOT EXISTS u_stylebox (
    id varchar(50) PRIMARY KEY,
    boxid varchar(50),
    states int DEFAULT 0,
    znums int,
    setdepot_id varchar(50),
    depot_id varchar(50),
    salestype varchar(50),
    comment varchar(500),
    sure int,
    cr_name varchar(50),
    cr_date timestamp,
    up_name varchar(50),
    up_date timestamp
);
CREATE TABLE IF NOT EXISTS u_styleboxsub (
    id varchar(50) PRIMARY KEY,
    code varchar(50),
    clothing_id varchar(50),
    nums int
);
CREATE TABLE IF NOT EXISTS u_tmbox (
    czbox_id varchar(50),
    czbox_use int
);
CREATE TABLE IF NOT EXISTS s_print_info (
    code varchar(50),
    prn_name varchar(50),
    prn_date timestamp,
    prn_count int
);

-- Style-matching bills: the bill, its main items and their paired items; and the confirmed pairings
CREATE TABLE IF NOT EXISTS u_quotadp (
    id varchar(50) PRIMARY KEY,
    code varchar(100),
    states int DEFAULT 0,
    chk_sure int,
    sure int,
    set_date timestamp,
    set_text varchar(300),
    comment varchar(500),
    cr_name varchar(50),
    cr_date timestamp,
    chk_name varchar(50),
    chk_date timestamp,
    sure_name varchar(50),
    sure_date timestamp
);
CREATE TABLE IF NOT EXISTS u_quotadpc (
    id varchar(50) PRIMARY KEY,
    code varchar(50),
    clothing_id varchar(50)
);
CREATE TABLE IF NOT EXISTS u_quotadpcsub (
    id varchar(50) PRIMARY KEY,
    code varchar(50),
    clothing_id varchar(50),
    dp_clothing_id varchar(50),
    dp_nums int
);
CREATE TABLE IF NOT EXISTS b_quotadp (
    clothing_id varchar(50) PRIMARY KEY,
    sure int,
    states int,
    cr_name varchar(50),
    cr_date timestamp
);
CREATE TABLE IF NOT EXISTS b_quotadpsub (
    id varchar(50) PRIMARY KEY,
    clothing_id varchar(50),
    dp_clothing_id varchar(50),
    dp_nums int,
    sure int,
    cr_name varchar(50),
    cr_date timestamp
);

-- Business documents that matching styles are loaded into: style rows (u_*style) and detail rows (u_*sub)
DO $$
DECLARE
    d text;
BEGIN
    FOREACH d IN ARRAY ARRAY['indent', 'plan', 'indepotplan', 'indepot', 'outdepotplan', 'outdepot', 'quota', 'sell',
        'outindentsq', 'outindentset', 'moveplan', 'move', 'msell'] LOOP
        EXECUTE format('CREATE TABLE IF NOT EXISTS dbo.%I (id varchar(50) PRIMARY KEY, code varchar(50), boxid varchar(50),
            style_id varchar(50), x_price numeric(18, 2), j_price numeric(18, 2), j_cost numeric(18, 2), discount numeric(18, 4),
            nums int, comment varchar(500))', 'u_' || d || 'style');
        EXECUTE format('CREATE TABLE IF NOT EXISTS dbo.%I (id varchar(50) PRIMARY KEY, code varchar(50), style_code varchar(50),
            clothing_id varchar(50), nums int, x_price numeric(18, 2), j_price numeric(18, 2), j_cost numeric(18, 2),
            discount numeric(18, 4), comment varchar(500))', 'u_' || d || 'sub');
    END LOOP;
END $$;

-- The stock database: target stock per depot and SKU
CREATE SCHEMA IF NOT EXISTS stock;
CREATE TABLE IF NOT EXISTS stock.stock_depot_data (
    depot_id varchar(50),
    clothing_id varchar(50),
    m_nums int,
    PRIMARY KEY (depot_id, clothing_id)
);

-- Sets the target stock of every depot of depot_table for every SKU of style_table (both made by
-- archives.style.stock.depot.get and .style.get), overwriting targets already set.
CREATE OR REPLACE FUNCTION proc_sure_sync_stocknot(depot_table text, style_table text)
RETURNS void LANGUAGE plpgsql AS $$
BEGIN
    EXECUTE format('MERGE INTO stock.stock_depot_data AS aa
        USING (SELECT a.id AS depot_id, b.id AS clothing_id, b.m_nums FROM %s a CROSS JOIN %s b) bb
        ON aa.depot_id = bb.depot_id AND aa.clothing_id = bb.clothing_id
        WHEN NOT MATCHED THEN INSERT (depot_id, clothing_id, m_nums) VALUES (bb.depot_id, bb.clothing_id, bb.m_nums)
        WHEN MATCHED THEN UPDATE SET m_nums = bb.m_nums', to_regclass(depot_table), to_regclass(style_table));
END $$;

-- The signed-in users' parameters: each row's params_value is a JSON object keyed by P-code
CREATE TABLE IF NOT EXISTS s_userparams (
    user_id varchar(50) PRIMARY KEY,
    params_value text
);

-- The platform's roles and menus, which decide who may edit label details
CREATE TABLE IF NOT EXISTS plat_menusub (id varchar(50) PRIMARY KEY, itemid int);
CREATE TABLE IF NOT EXISTS plat_role (id varchar(50) PRIMARY KEY);
CREATE TABLE IF NOT EXISTS plat_rolemenu (role_id varchar(50), menusub_id varchar(50), states int);
CREATE TABLE IF NOT EXISTS plat_userrole (role_id varchar(50), code varchar(50));

-- Members (their depots are synced to NEXT)
CREATE TABLE IF NOT EXISTS vip_user (id varchar(50) PRIMARY KEY, depot_id varchar(50));

-- The label database: each user's barcode-label work table (tm_label_<UserId>; here the user of
-- host/appsettings.json), the print records and the last label number of each SKU
CREATE SCHEMA IF NOT EXISTS garlavex_label;
CREATE TABLE IF NOT EXISTS garlavex_label.tm_label_1 (
    boxid serial PRIMARY KEY,
    tmid varchar(100), clothing_id varchar(50), cz_id varchar(50), clothingid varchar(100), oldclothing varchar(100), styleid varchar(50),
    style_helpid varchar(50), colorid varchar(50), sizeid varchar(50), style_id varchar(50), style_name varchar(200), color_name varchar(100),
    size_name varchar(100), j_price numeric(18, 2), x_price numeric(18, 2), brand_name varchar(100), th_code varchar(50), style_label varchar(100),
    st_year varchar(100), st_month varchar(100), st_dl varchar(100), st_xl varchar(100), st_cloth varchar(100), st_xz varchar(100), st_type varchar(100),
    st_sex varchar(100), st_pitch varchar(100), st_patern varchar(100), st_bd varchar(100), st_selltype varchar(100), st_form varchar(100),
    st_stylist varchar(100), st_price varchar(100), st_ages varchar(100), st_material varchar(100)
);
DO $$
BEGIN
    FOR n IN 1..50 LOOP
        EXECUTE format('ALTER TABLE garlavex_label.tm_label_1 ADD COLUMN IF NOT EXISTS label_%s varchar(200)', n);
    END LOOP;
END $$;
CREATE TABLE IF NOT EXISTS garlavex_label.tm_style_label_records (
    LIKE garlavex_label.tm_label_1 INCLUDING DEFAULTS,
    cr_name varchar(50),
    cr_date timestamp
);
CREATE TABLE IF NOT EXISTS garlavex_label.tm_clothing_list (
    clothing_id varchar(50) PRIMARY KEY,
    max_number int
);

-- Shared stock: the stock of the depots and styles whose stock_share_flag is set
CREATE TABLE IF NOT EXISTS stock.stock_share (
    depot_id varchar(50),
    clothing_id varchar(50),
    k_num int,
    PRIMARY KEY (depot_id, clothing_id)
);
CREATE OR REPLACE FUNCTION proc_calc_stock_share() RETURNS void LANGUAGE sql AS $$
    DELETE FROM stock.stock_share;
    INSERT INTO stock.stock_share (depot_id, clothing_id, k_num)
    SELECT s.depot_id, s.clothing_id, s.k_num
    FROM dbo.b_stock s
    JOIN dbo.b_depot d ON d.id = s.depot_id AND d.stock_share_flag = 1
    JOIN dbo.b_clothing c ON c.id = s.clothing_id
    JOIN dbo.b_style t ON t.id = c.style_id AND t.stock_share_flag = 1;
$$;
