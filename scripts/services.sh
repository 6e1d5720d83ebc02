#!/usr/bin/env bash
# 安装、启动并准备 localhost 上的 MariaDB 与 Redis（可重复运行）
set -e
cd "$(dirname "$0")/.."
if ! command -v mariadbd-safe >/dev/null || ! command -v redis-server >/dev/null; then
  apt-get update && apt-get install -y mariadb-server redis-server
fi
if ! mariadb-admin ping --silent 2>/dev/null; then
  mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
  nohup mariadbd-safe >/dev/null 2>&1 &
fi
redis-cli ping 2>/dev/null | grep -q PONG || redis-server --daemonize yes --bind 127.0.0.1
until mariadb-admin ping --silent 2>/dev/null; do sleep 1; done
until redis-cli ping 2>/dev/null | grep -q PONG; do sleep 1; done
mariadb -e "CREATE DATABASE IF NOT EXISTS prilevan CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS 'prilevan'@'localhost' IDENTIFIED BY 'prilevan';
GRANT ALL ON prilevan.* TO 'prilevan'@'localhost';"
mariadb prilevan < db/schema.sql
