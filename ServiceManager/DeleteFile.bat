#!/bin/sh
:; find "$(dirname "$0")/Log" -type f -mtime +"$1" -delete; exit 0
@echo off
rem Deletes the files under Log that are older than %1 days (the first two lines do the same under sh).
forfiles /p "%~dp0Log" /s /m *.* /d -%1 /c "cmd /c del /q @path" 2>nul
