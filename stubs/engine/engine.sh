#!/bin/sh
# Stand-in for the engine, which is a desktop CAD product's console program and cannot run here.
# Usage: engine.sh <input text file> <output file> <summary json file>
# Writes the input upper-cased to the output and its line and word counts to the summary.
# Sleeps ENGINE_DELAY seconds first when that variable is set.

input="$1"
output="$2"
summary="$3"

echo "engine: started"
if [ -n "$ENGINE_DELAY" ]; then
    echo "engine: waiting $ENGINE_DELAY s"
    sleep "$ENGINE_DELAY"
fi

if [ ! -f "$input" ]; then
    echo "engine: input $input not found" >&2
    exit 1
fi

echo "engine: processing $input"
tr '[:lower:]' '[:upper:]' < "$input" > "$output"
lines=$(wc -l < "$input")
words=$(wc -w < "$input")
printf '{"lines":%d,"words":%d}\n' "$lines" "$words" > "$summary"
echo "engine: done"
