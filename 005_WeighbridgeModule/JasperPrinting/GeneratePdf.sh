#!/bin/sh
# Renders input.xml (in this folder) with the report named by $1 into the PDF $2: the Linux counterpart of
# GeneratePdf.bat, run through the JasperRenderer stand-in beside it.
cd "$(dirname "$0")" && exec mono JasperRenderer.exe "$1" "$2" input.xml
