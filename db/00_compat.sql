-- T-SQL forms the site's SQL uses that PostgreSQL is taught here, so the SQL Server stand-in
-- (stubs/SqlServerStandIn) can pass them on as they are. Loaded first; everything lives in schema public,
-- which is on the database's search_path (dbo, public). Can be loaded again.
set client_min_messages = warning;

-- 'text' + column: string concatenation (NULL + 'x' is NULL, as in T-SQL).
create or replace function public.tsql_concat(a text, b text) returns text language sql immutable as 'select a || b';
drop operator if exists public.+ (text, text);
create operator public.+ (leftarg = text, rightarg = text, function = public.tsql_concat);

-- getdate(): the local date and time, to the millisecond.
create or replace function public.getdate() returns timestamp language sql stable as 'select localtimestamp(3)';

-- datediff(minute, a, b): the stand-in passes the date part as a string. Counts the minute boundaries crossed, as T-SQL does.
create or replace function public.datediff(part text, a timestamp, b timestamp) returns integer language sql immutable as $$
select (extract(epoch from date_trunc('minute', b) - date_trunc('minute', a)) / 60)::integer
$$;

-- int and text compared as T-SQL does (the text is converted to a number, '' to 0):
-- cus_code = '' + @SearchText + '', int_col in (select text_col ...), int_col like '12%' (the stand-in sends ilike).
-- Declared for bigint only, so int and smallint columns reach them through PostgreSQL's implicit casts.
create or replace function public.tsql_num(b text) returns bigint language sql immutable as $$select (case when btrim(b) = '' then '0' else b end)::bigint$$;
create or replace function public.tsql_int_eq_text(a bigint, b text) returns boolean language sql immutable as 'select a = public.tsql_num(b)';
create or replace function public.tsql_int_like_text(a bigint, b text) returns boolean language sql immutable as 'select a::text like b';
drop operator if exists public.= (bigint, text);
drop operator if exists public.~~* (bigint, text);
create operator public.= (leftarg = bigint, rightarg = text, function = public.tsql_int_eq_text);
create operator public.~~* (leftarg = bigint, rightarg = text, function = public.tsql_int_like_text);

-- bit columns (boolean here) compared with and given 0/1, as the site writes them: wss_active=1, values(..., 1, ...).
create or replace function public.tsql_bool_eq_int(a boolean, b bigint) returns boolean language sql immutable as 'select a = (b <> 0)';
drop operator if exists public.= (boolean, bigint);
create operator public.= (leftarg = boolean, rightarg = bigint, function = public.tsql_bool_eq_int);
-- integer to boolean in assignments (insert values, update set), as T-SQL converts 0/1 to bit. Needs a superuser.
update pg_cast set castcontext = 'a' where castsource = 'integer'::regtype and casttarget = 'boolean'::regtype;
