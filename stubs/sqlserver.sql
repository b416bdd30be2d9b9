-- Replaces the SQL Server built-ins that the code's SQL calls, made on PostgreSQL in schema dbo.
CREATE SCHEMA IF NOT EXISTS dbo;
SET search_path = dbo, public;

CREATE OR REPLACE FUNCTION dbo.getdate() RETURNS timestamp LANGUAGE sql STABLE AS 'SELECT localtimestamp';
CREATE OR REPLACE FUNCTION dbo.isnull(anycompatible, anycompatible) RETURNS anycompatible LANGUAGE sql IMMUTABLE AS 'SELECT coalesce($1, $2)';
CREATE OR REPLACE FUNCTION dbo.len(text) RETURNS int LANGUAGE sql IMMUTABLE AS 'SELECT length(rtrim($1))';
CREATE OR REPLACE FUNCTION dbo.charindex(text, text) RETURNS int LANGUAGE sql IMMUTABLE AS 'SELECT strpos($2, $1)';

-- '+' on text concatenates, as in T-SQL.
CREATE OR REPLACE FUNCTION dbo.tsql_concat(text, text) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT $1 || $2';
DO $$
BEGIN
    IF NOT EXISTS (SELECT 1 FROM pg_operator o JOIN pg_namespace n ON n.oid = o.oprnamespace
                   WHERE n.nspname = 'dbo' AND o.oprname = '+' AND o.oprleft = 'text'::regtype) THEN
        CREATE OPERATOR dbo.+ (LEFTARG = text, RIGHTARG = text, FUNCTION = dbo.tsql_concat);
    END IF;
END $$;

-- Text converts to numbers and dates where a value is assigned to a column (INSERT, UPDATE SET), as in T-SQL,
-- where '' is 0 for a number and 1900-01-01 for a date.
CREATE OR REPLACE FUNCTION dbo.tsql_integer(text) RETURNS integer LANGUAGE sql IMMUTABLE AS
    $$SELECT CASE WHEN btrim($1) = '' THEN 0 ELSE int4in(btrim($1)::cstring) END$$;
CREATE OR REPLACE FUNCTION dbo.tsql_bigint(text) RETURNS bigint LANGUAGE sql IMMUTABLE AS
    $$SELECT CASE WHEN btrim($1) = '' THEN 0 ELSE int8in(btrim($1)::cstring) END$$;
CREATE OR REPLACE FUNCTION dbo.tsql_numeric(text) RETURNS numeric LANGUAGE sql IMMUTABLE AS
    $$SELECT CASE WHEN btrim($1) = '' THEN 0 ELSE numeric_in(btrim($1)::cstring, 0, -1) END$$;
CREATE OR REPLACE FUNCTION dbo.tsql_timestamp(text) RETURNS timestamp LANGUAGE sql STABLE AS
    $$SELECT CASE WHEN btrim($1) = '' THEN timestamp '1900-01-01' ELSE timestamp_in(btrim($1)::cstring, 0, -1) END$$;
CREATE OR REPLACE FUNCTION dbo.tsql_date(text) RETURNS date LANGUAGE sql STABLE AS
    $$SELECT CASE WHEN btrim($1) = '' THEN date '1900-01-01' ELSE date_in(btrim($1)::cstring) END$$;
DO $$
DECLARE
    s text;
    d text;
BEGIN
    FOREACH s IN ARRAY ARRAY['text', 'varchar'] LOOP
        FOREACH d IN ARRAY ARRAY['integer', 'bigint', 'numeric', 'timestamp', 'date'] LOOP
            IF NOT EXISTS (SELECT 1 FROM pg_cast WHERE castsource = s::regtype AND casttarget = d::regtype) THEN
                EXECUTE format('CREATE CAST (%s AS %s) WITH FUNCTION dbo.tsql_%s(text) AS ASSIGNMENT', s, d, d);
            END IF;
        END LOOP;
    END LOOP;
END $$;

-- Text compared with a number or a date, as in ISNULL(id, 0) <> 0, code = 1000, id IN (8042…) or a parameter left
-- out ('') against states or a date: T-SQL converts the text, and '' is 0 or 1900-01-01. tsql_cmp gives -1, 0 or 1;
-- text that is no number, which T-SQL would refuse to convert, compares as text.
CREATE OR REPLACE FUNCTION dbo.tsql_cmp(text, numeric) RETURNS int LANGUAGE sql IMMUTABLE AS $$
    SELECT CASE WHEN $1 IS NULL OR $2 IS NULL THEN NULL
                WHEN btrim($1) = '' THEN sign(0 - $2)::int
                WHEN btrim($1) ~ '^[-+]?[0-9]+(\.[0-9]*)?$' THEN sign(btrim($1)::numeric - $2)::int
                WHEN $1 < $2::text THEN -1 WHEN $1 > $2::text THEN 1 ELSE 0 END
$$;
CREATE OR REPLACE FUNCTION dbo.tsql_cmp(text, timestamp) RETURNS int LANGUAGE sql STABLE AS $$
    SELECT CASE WHEN dbo.tsql_timestamp($1) < $2 THEN -1 WHEN dbo.tsql_timestamp($1) > $2 THEN 1 WHEN $1 IS NOT NULL AND $2 IS NOT NULL THEN 0 END
$$;
DO $$
DECLARE
    d text;
    o text[];
    a text[];
BEGIN
    FOREACH d IN ARRAY ARRAY['integer', 'bigint', 'numeric', 'timestamp'] LOOP
        FOREACH o SLICE 1 IN ARRAY ARRAY[['=', 'eq'], ['<>', 'ne'], ['<', 'lt'], ['<=', 'le'], ['>', 'gt'], ['>=', 'ge']] LOOP
            EXECUTE format('CREATE OR REPLACE FUNCTION dbo.tsql_%s(text, %s) RETURNS boolean LANGUAGE sql STABLE AS %L',
                o[2], d, format('SELECT dbo.tsql_cmp($1, $2::%s) %s 0', CASE d WHEN 'timestamp' THEN d ELSE 'numeric' END, o[1]));
            EXECUTE format('CREATE OR REPLACE FUNCTION dbo.tsql_%s(%s, text) RETURNS boolean LANGUAGE sql STABLE AS %L',
                o[2], d, format('SELECT 0 %s dbo.tsql_cmp($2, $1::%s)', o[1], CASE d WHEN 'timestamp' THEN d ELSE 'numeric' END));
            FOREACH a SLICE 1 IN ARRAY ARRAY[['text', d], [d, 'text']] LOOP
                IF NOT EXISTS (SELECT 1 FROM pg_operator p JOIN pg_namespace n ON n.oid = p.oprnamespace
                               WHERE n.nspname = 'dbo' AND p.oprname = o[1] AND p.oprleft = a[1]::regtype AND p.oprright = a[2]::regtype) THEN
                    EXECUTE format('CREATE OPERATOR dbo.%s (LEFTARG = %s, RIGHTARG = %s, FUNCTION = dbo.tsql_%s)', o[1], a[1], a[2], o[2]);
                END IF;
            END LOOP;
        END LOOP;
    END LOOP;
END $$;

-- A prefix '+' on text, as in a.styleid+a.colorid+ + RTRIM(x).
CREATE OR REPLACE FUNCTION dbo.tsql_uplus(text) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT $1';
DO $$
BEGIN
    IF NOT EXISTS (SELECT 1 FROM pg_operator o JOIN pg_namespace n ON n.oid = o.oprnamespace
                   WHERE n.nspname = 'dbo' AND o.oprname = '+' AND o.oprleft = 0 AND o.oprright = 'text'::regtype) THEN
        CREATE OPERATOR dbo.+ (RIGHTARG = text, FUNCTION = dbo.tsql_uplus);
    END IF;
END $$;

-- OBJECT_ID('tempdb..#x') or OBJECT_ID('db.dbo.name'): the table's oid, or null when there is none.
CREATE OR REPLACE FUNCTION dbo.object_id(name text) RETURNS int LANGUAGE sql STABLE AS $$
    SELECT CASE WHEN name LIKE 'tempdb.%#%' THEN to_regclass(quote_ident(lower(substr(name, strpos(name, '#')))))::oid::int
                ELSE to_regclass(lower(replace(name, '.dbo.', '.')))::oid::int END
$$;

-- text + int is int, as T-SQL converts the text to int.
CREATE OR REPLACE FUNCTION dbo.tsql_add(text, integer) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT $1::integer + $2';
DO $$
BEGIN
    IF NOT EXISTS (SELECT 1 FROM pg_operator o JOIN pg_namespace n ON n.oid = o.oprnamespace
                   WHERE n.nspname = 'dbo' AND o.oprname = '+' AND o.oprleft = 'text'::regtype AND o.oprright = 'integer'::regtype) THEN
        CREATE OPERATOR dbo.+ (LEFTARG = text, RIGHTARG = integer, FUNCTION = dbo.tsql_add);
    END IF;
END $$;

-- LTRIM of a number, as in RIGHT('000000'+LTRIM(n+1),5).
CREATE OR REPLACE FUNCTION dbo.ltrim(integer) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT $1::text';
CREATE OR REPLACE FUNCTION dbo.ltrim(bigint) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT $1::text';
