CREATE TABLE Employees (EmployeeID int PRIMARY KEY, TitleOfCourtesy nvarchar(25), LastName nvarchar(20), FirstName nvarchar(10), BirthDate datetime, City nvarchar(15), HireDate datetime, Title nvarchar(30), Notes ntext);
INSERT INTO Employees VALUES (1, 'Ms.', 'Brook', 'Alma', '1971-03-14', 'Leeds', '2001-06-01', 'Sales Manager', 'Alma came from R&D to run the northern sales team, and has kept its three largest customers since she joined in 2001.');
INSERT INTO Employees VALUES (2, 'Mr.', 'Okafor', 'Tunde', '1983-11-02', 'Bristol', '2010-09-15', 'Sales Representative', 'Tunde looks after the shops in the south west.');
INSERT INTO Employees VALUES (3, 'Dr.', 'Lindqvist', 'Eva', '1966-07-28', 'York', '1998-02-09', 'Vice President, Sales', 'Eva set up the company''s first export office.');
