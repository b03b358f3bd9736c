@echo off
rem Stand-in for the Daltator Administrator installer, served by the update server stand-in.
echo Daltator Administrator installer stand-in: nothing is installed.
exit /b 0
