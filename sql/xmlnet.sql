CREATE TABLE employees (notes ntext);
INSERT INTO employees VALUES ('<Notes>Alma runs the northern sales team.</Notes>');
INSERT INTO employees VALUES ('<Notes>Tunde looks after the shops in the south west.</Notes>');
