#!/bin/sh
# Stand-in for the device tools vol.exe, Common\AutoRotationOn.exe and Common\AutoRotationOff.exe:
# copied under each name, it only records that it ran, by its own name, in ran.log beside itself.
echo "$(basename "$0")" >> "$(dirname "$0")/ran.log"
