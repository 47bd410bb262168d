#!/bin/sh
# Test editor for the CLI's edit/open: marks the JSON file it is given as edited.
sed -i '0,/{/s//{"edited":"yes",/' "$1"
