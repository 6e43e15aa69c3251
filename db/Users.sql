-- The Users database (TBL_Users, TBL_Permissions), in SQL that the OleDb stand-in's SQLite runs.
CREATE TABLE TBL_Users (
    user_id INTEGER PRIMARY KEY AUTOINCREMENT,
    login_name TEXT NOT NULL,
    password TEXT,
    first_name TEXT,
    last_name TEXT,
    comments TEXT,
    is_admin YESNO NOT NULL DEFAULT 0
);

CREATE TABLE TBL_Permissions (
    user_id INTEGER NOT NULL,
    enum_id INTEGER NOT NULL
);
