#!/usr/bin/env bash
# The help viewer start.sh gives the program (MONO_HELP_VIEWER): Mono's Help.ShowHelp runs it with
# file:///…/UpdateManagerHelp_en.chm, with ::/<topic>.htm appended for a topic; xchm wants
# file:///…/UpdateManagerHelp_en.chm#xchm:/<topic>.htm. Without the MIME types manager
# wxWidgets takes .htm for HTML, also where no program is registered for text/html. The help is
# English; C.UTF-8 spares xchm a locale that start.sh may have set but the system lacks.
url=$1
[[ $url == *::/* ]] || url+=::/
exec env LC_ALL=C.UTF-8 wx_filesys_no_mimetypesmanager=1 xchm "${url/::\//#xchm:/}"
