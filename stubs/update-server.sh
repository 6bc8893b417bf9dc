#!/usr/bin/env bash
# Stand-in for the update server, not the real one: zips the files of a release folder into package.zip
# in a new temporary folder, writes upgrade.xml for it there and serves that folder on 127.0.0.1:<port>.
# Usage: stubs/update-server.sh <release folder> <version> <port>
set -euo pipefail
dir=$(mktemp -d)
(cd "$1" && python3 -m zipfile -c "$dir/package.zip" *)
md5=$(md5sum "$dir/package.zip" | cut -d' ' -f1)
echo "<Upgrade><Version>$2</Version><Url>http://127.0.0.1:$3/package.zip</Url><Md5>$md5</Md5></Upgrade>" > "$dir/upgrade.xml"
exec python3 -m http.server "$3" --bind 127.0.0.1 --directory "$dir"
