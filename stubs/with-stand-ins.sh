#!/usr/bin/env bash
# Starts the Photozou and Twitter stand-ins on 127.0.0.1, points the clients at them, runs the
# command given, and stops the stand-ins again. Their logs go to stubs/photozou.log and
# stubs/twitter.log.
#   stubs/with-stand-ins.sh COMMAND [ARGUMENT...]
set -u
here=$(cd "$(dirname "$0")" && pwd)
photozou_port=${PHOTOZOU_PORT:-18080}
twitter_port=${TWITTER_PORT:-18081}
python3 "$here/photozou_server.py" "$photozou_port" > "$here/photozou.log" 2>&1 &
photozou=$!
python3 "$here/twitter_server.py" "$twitter_port" > "$here/twitter.log" 2>&1 &
twitter=$!
trap 'kill $photozou $twitter 2>/dev/null' EXIT
for port in "$photozou_port" "$twitter_port"; do
	for _ in $(seq 50); do
		(exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break
		sleep 0.1
	done
done
export PHOTOZOU_API_URL="http://127.0.0.1:$photozou_port/rest/"
export TWITTER_URL="http://127.0.0.1:$twitter_port/"
"$@"
