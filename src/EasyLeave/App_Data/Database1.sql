CREATE TABLE users (Id integer PRIMARY KEY, username text, password text, role text, email text);
CREATE TABLE requests (requestId integer PRIMARY KEY, Id integer, requestfrom datetime, requestto datetime, status integer);
CREATE TABLE leaves (leaveId integer PRIMARY KEY, Id integer, fromdate datetime, todate datetime, requestId integer);
CREATE TABLE Tables (Id integer PRIMARY KEY);
INSERT INTO users (username, password, role, email) VALUES ('admin', 'admin', 'admin', 'admin@easyleave.example');
