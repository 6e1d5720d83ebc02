-- 授权与操作日志所用的表（只含代码读写的列）
CREATE TABLE IF NOT EXISTS tb_sto_store (id BIGINT PRIMARY KEY, name VARCHAR(100));
CREATE TABLE IF NOT EXISTS tb_sys_user (id BIGINT PRIMARY KEY, store_id BIGINT NOT NULL, mp_open_id VARCHAR(64));
CREATE TABLE IF NOT EXISTS tb_sys_user_role (sysuser_id BIGINT NOT NULL, role_id BIGINT NOT NULL);
CREATE TABLE IF NOT EXISTS tb_sys_role_menu_rel (role_id BIGINT NOT NULL, menu_id BIGINT NOT NULL);
CREATE TABLE IF NOT EXISTS tb_sys_model_menu (id BIGINT PRIMARY KEY, model INT NOT NULL, serial_no VARCHAR(64) NOT NULL);
CREATE TABLE IF NOT EXISTS erp_auth_biz_log (
  id BIGINT AUTO_INCREMENT PRIMARY KEY, store_id BIGINT NOT NULL, module INT, biz_type INT NOT NULL,
  biz_no VARCHAR(64), biz_content TEXT, auth_status INT NOT NULL, reason VARCHAR(255),
  create_user_id BIGINT NOT NULL, create_user_name VARCHAR(64), create_ip VARCHAR(64),
  auth_user_id BIGINT, auth_user_name VARCHAR(64), auth_time DATETIME, auth_ip VARCHAR(64),
  create_time DATETIME NOT NULL, update_time DATETIME NOT NULL);
CREATE TABLE IF NOT EXISTS erp_operate_log (
  id BIGINT AUTO_INCREMENT PRIMARY KEY, action_url VARCHAR(500), source_biz_type INT NOT NULL,
  source_biz_name VARCHAR(64), module_type INT NOT NULL, store_id BIGINT NOT NULL, emp_id BIGINT NOT NULL,
  emp_name VARCHAR(64), source_ip VARCHAR(64), request_content TEXT, response_content TEXT,
  create_time DATETIME NOT NULL, complete_time DATETIME);
