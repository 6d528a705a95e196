-- A small attendance database for the Access ODBC driver stand-in: two badges over three days,
-- badge 101 with no 'O' punch on 2026-01-07.
CREATE TABLE USERINFO (USERID INTEGER PRIMARY KEY, Badgenumber TEXT);
CREATE TABLE CHECKINOUT (USERID INTEGER, CHECKTIME TEXT, CHECKTYPE TEXT);
INSERT INTO USERINFO VALUES (1, '101'), (2, '102');
INSERT INTO CHECKINOUT VALUES
    (1, '2026-01-05 08:10:00', 'I'), (1, '2026-01-05 08:02:00', 'I'), (1, '2026-01-05 17:30:00', 'O'), (1, '2026-01-05 17:00:00', 'O'),
    (1, '2026-01-06 07:55:00', 'I'), (1, '2026-01-06 16:45:00', 'O'),
    (1, '2026-01-07 08:00:00', 'I'),
    (2, '2026-01-05 09:00:00', 'I'), (2, '2026-01-05 18:00:00', 'O'),
    (2, '2026-01-06 08:30:00', 'I'), (2, '2026-01-06 17:15:00', 'O'),
    (2, '2026-01-07 08:45:00', 'I'), (2, '2026-01-07 17:05:00', 'O');
