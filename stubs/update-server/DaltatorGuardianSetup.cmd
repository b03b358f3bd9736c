@echo off
rem Stand-in for the Daltator Guardian installer, served by the update server stand-in.
echo Daltator Guardian installer stand-in: nothing is installed.
exit /b 0
