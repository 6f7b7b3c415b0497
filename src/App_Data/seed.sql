-- One admin and one coach, so that the portal can be signed into.
INSERT INTO Users (Id, FirstName, LastName, Email, Password, Title, Description, Gender, DOB, IsCoach, isEnabled, AccessLevel, DateCreated, DateModified) VALUES
  ('admin-0001', 'Ada', 'Admin', 'admin@minovex.local', 'Admin123!', NULL, NULL, 'Female', '1980-01-01', 0, 1, 1000, UTC_TIMESTAMP(3), UTC_TIMESTAMP(3)),
  ('coach-0001', 'Cole', 'Coach', 'coach@minovex.local', 'Coach123!', 'Running coach', 'Seeded coach account', 'Male', '1985-01-01', 1, 1, 100, UTC_TIMESTAMP(3), UTC_TIMESTAMP(3));
