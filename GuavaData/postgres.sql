-- Server functions that SqlProvider's PostgreSQL branches call; load this into the database
-- before Pivot or Unpivot is used on PostgreSQL.

-- crosstab(source, categories) reads an Unpivot table back in its wide form.
CREATE EXTENSION IF NOT EXISTS tablefunc;

-- unpivot reads a Pivot table back in its attribute form: for each of the query's columns, one
-- row per row of the query where that column is not null, with the key, the column's name from
-- names and its value as text.
CREATE OR REPLACE FUNCTION unpivot(query text, alias text, key text, columns text[], names text[])
RETURNS SETOF record LANGUAGE plpgsql AS $$
BEGIN
    FOR i IN 1 .. coalesce(array_length(columns, 1), 0) LOOP
        RETURN QUERY EXECUTE format('SELECT %s.%s, %L::text, %s.%s::text FROM (%s) %s WHERE %s.%s IS NOT NULL',
            alias, key, names[i], alias, columns[i], query, alias, alias, columns[i]);
    END LOOP;
END
$$;
