#!/usr/bin/env bash
# Builds everything, starts the two stand-ins on 127.0.0.1, runs the tests under Mono and Xvfb,
# and stops the stand-ins again.
set -eu
cd "$(dirname "$0")/.."
dotnet build PhotozouUpload.slnx
python3 stubs/photozou_server.py 18080 > tests/bin/photozou.log 2>&1 &
photozou=$!
python3 stubs/twitter_server.py 18081 > tests/bin/twitter.log 2>&1 &
twitter=$!
trap 'kill $photozou $twitter' EXIT
sleep 1
export PHOTOZOU_API_URL=http://127.0.0.1:18080/rest/ TWITTER_URL=http://127.0.0.1:18081/ MONO_IOMAP=all
xvfb-run -a dotnet test --no-build tests/Tests.csproj
