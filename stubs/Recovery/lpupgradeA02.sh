#!/bin/sh
# Stand-in for lpupgradeA02.exe, the handheld's OS upgrade program that the updater (VisionUpdate)
# starts as \USB Disk\Updates\Recovery\lpupgradeA02.exe: it "flashes" each file of \USB Disk\Updates\OS
# (one line per file with its size in $STUB_LOG) and then reboots the handheld, which here ends the
# program that started it. Installed under that name by the updater's start command and tests.
os="$(dirname "$0")/../OS"
for f in "$os"/*; do
    [ -f "$f" ] && [ -n "$STUB_LOG" ] && echo "lpupgradeA02 flash $(basename "$f") $(wc -c < "$f")" >> "$STUB_LOG"
done
sleep 2 # flashing
[ -n "$STUB_LOG" ] && echo "lpupgradeA02 reboot" >> "$STUB_LOG"
kill "$PPID"
