-- Test schema for the MySQL data source: three tables with foreign keys and a view, plus the user the
-- tests' settings files name. Rerunnable: drops and recreates everything.
DROP DATABASE IF EXISTS shop;
DROP DATABASE IF EXISTS shop_identity;
CREATE DATABASE shop;
CREATE DATABASE shop_identity;
CREATE USER IF NOT EXISTS 'shop'@'%' IDENTIFIED BY 'shop';
CREATE USER IF NOT EXISTS 'shop'@'localhost' IDENTIFIED BY 'shop';
GRANT ALL PRIVILEGES ON shop.* TO 'shop'@'%';
GRANT ALL PRIVILEGES ON shop_identity.* TO 'shop'@'%';
GRANT ALL PRIVILEGES ON shop.* TO 'shop'@'localhost';
GRANT ALL PRIVILEGES ON shop_identity.* TO 'shop'@'localhost';
FLUSH PRIVILEGES;
USE shop;
CREATE TABLE customer (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  name VARCHAR(100) NOT NULL,
  email VARCHAR(200) NOT NULL UNIQUE,
  active TINYINT(1) NOT NULL DEFAULT 1,
  created DATETIME NULL
);
CREATE TABLE orders (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  customer_id INT NOT NULL,
  order_date DATE NOT NULL,
  total DECIMAL(10,2) NULL,
  CONSTRAINT fk_orders_customer FOREIGN KEY (customer_id) REFERENCES customer (id)
);
CREATE TABLE order_line (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  order_id INT NOT NULL,
  product VARCHAR(100) NOT NULL,
  quantity INT NOT NULL,
  price DECIMAL(10,2) NOT NULL,
  CONSTRAINT fk_order_line_orders FOREIGN KEY (order_id) REFERENCES orders (id)
);
CREATE VIEW customer_orders AS
  SELECT c.id AS customer_id, c.name, COUNT(o.id) AS order_count
  FROM customer c LEFT JOIN orders o ON o.customer_id = c.id GROUP BY c.id, c.name;
INSERT INTO customer (name, email) VALUES ('Ann', 'ann@example.com'), ('Bob', 'bob@example.com');
INSERT INTO orders (customer_id, order_date, total) VALUES (1, '2024-01-02', 12.50);
INSERT INTO order_line (order_id, product, quantity, price) VALUES (1, 'Pen', 5, 2.50);
