#!/usr/bin/env bash
# Stands for the operator's printer: starts CUPS (when not running) and makes a cups-pdf queue
# "PDF" the default printer, so every printed page lands as a PDF file in /var/spool/cups-pdf/out.
# As root, non-interactive, safe to run again.
set -euo pipefail
OUT=/var/spool/cups-pdf/out
mkdir -p "$OUT"
chmod 1777 "$OUT"
# All jobs, whoever prints them, go to the one known folder.
sed -i -E "s|^#? *Out .*|Out $OUT|; s|^#? *AnonDirName .*|AnonDirName $OUT|" /etc/cups/cups-pdf.conf
grep -q "^Out $OUT" /etc/cups/cups-pdf.conf || echo "Out $OUT" >> /etc/cups/cups-pdf.conf
if ! lpstat -r 2>/dev/null | grep -q "is running"; then
    cupsd
    for _ in $(seq 50); do lpstat -r 2>/dev/null | grep -q "is running" && break; sleep 0.2; done
fi
# (lpadmin warns that printer drivers are deprecated; the cups-pdf PPD is still what this CUPS uses.)
lpstat -p PDF >/dev/null 2>&1 || lpadmin -p PDF -E -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd 2>&1 | grep -v "deprecated" >&2 || true
cupsenable PDF
cupsaccept PDF
lpadmin -d PDF
echo "printer: PDF (cups-pdf) is the default; pages land in $OUT"
