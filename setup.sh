# Sourced by test.sh and start.sh from the repository root. Installs what a new Debian machine
# lacks (Mono, Xvfb, xdg-utils, gcc, a Latin-1 locale) and builds the pty preload library.
missing=""
command -v mono >/dev/null || missing="$missing mono-complete"
command -v xvfb-run >/dev/null || missing="$missing xvfb xauth"
command -v xdg-open >/dev/null || missing="$missing xdg-utils"
command -v gcc >/dev/null || missing="$missing gcc libc6-dev"
[ -e /usr/share/i18n/locales/en_US ] || missing="$missing locales"
if [ -n "$missing" ]; then
    apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y $missing
fi
# The program's serial text goes through Encoding.Default, an ANSI code page on Windows. Under
# Mono that follows the locale, so it runs in a Latin-1 locale, where every byte round-trips.
locale -a | grep -qx en_US.iso88591 || localedef -i en_US -f ISO-8859-1 en_US.ISO-8859-1
[ -e stubs/ptyfix/ptyfix.so ] || gcc -shared -fPIC -O2 -o stubs/ptyfix/ptyfix.so stubs/ptyfix/ptyfix.c -ldl
PING_ENV="LANG=en_US.ISO-8859-1 LC_ALL=en_US.ISO-8859-1 LD_PRELOAD=$PWD/stubs/ptyfix/ptyfix.so"
