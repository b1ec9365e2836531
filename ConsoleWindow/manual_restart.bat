@echo off
cd /d "%~dp0"
LandeNia.exe /restart
