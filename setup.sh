# Installs the Debian packages a new machine lacks (Mono, Xvfb, xdg-utils). Sourced by the scripts.
missing=""
command -v mono >/dev/null || missing="$missing mono-complete"
command -v xvfb-run >/dev/null || missing="$missing xvfb xauth"
command -v xdg-open >/dev/null || missing="$missing xdg-utils"
if [ -n "$missing" ]; then
    apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y $missing
fi
export MONO_IOMAP=all
