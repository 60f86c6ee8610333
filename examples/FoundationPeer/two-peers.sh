#!/bin/bash
# Runs two FoundationPeer processes on one machine, in two network namespaces joined by a veth pair
# (the ports are fixed), each with its own HOME and save folder. Run as root from anywhere:
#   examples/FoundationPeer/two-peers.sh
# Three rounds: plain, with a passphrase, and with a wrong passphrase. In each, Alice connects to
# Bob; both send a folder and two files; the received copies are compared with the originals.
set -u
cd "$(dirname "$0")/../.."
W=${WORK:-/tmp/foundation-peer}
NS_A=nvx-peer-a; NS_B=nvx-peer-b; IP_A=10.77.0.1; IP_B=10.77.0.2
EXE=examples/FoundationPeer/bin/Debug/net48/FoundationPeer.exe
export MONO_IOMAP=all

cleanup() { ip netns del $NS_A 2>/dev/null; ip netns del $NS_B 2>/dev/null; }
trap cleanup EXIT
cleanup
ip netns add $NS_A && ip netns add $NS_B || exit 1
ip link add nvx-veth-a netns $NS_A type veth peer name nvx-veth-b netns $NS_B
ip -n $NS_A addr add $IP_A/24 broadcast + dev nvx-veth-a
ip -n $NS_B addr add $IP_B/24 broadcast + dev nvx-veth-b
for ns in $NS_A $NS_B; do ip -n $ns link set lo up; done
ip -n $NS_A link set nvx-veth-a up; ip -n $NS_B link set nvx-veth-b up

dotnet build examples/FoundationPeer/FoundationPeer.csproj 2>&1 | grep -E "error|Build succeeded" | sort -u
[ -f $EXE ] || exit 1

rm -rf "$W"
for p in alice bob; do
  mkdir -p "$W/$p/home" "$W/$p/out/$p-folder/sub"
  echo "$p one" > "$W/$p/out/$p-one.txt"
  head -c 300000 /dev/urandom > "$W/$p/out/$p-two.bin"
  echo "$p nested" > "$W/$p/out/$p-folder/sub/nested.txt"
  head -c 70000 /dev/urandom > "$W/$p/out/$p-folder/data.bin"
done

# start NAME NAMESPACE ROUND ARGS...: a peer whose stdin is a fifo held open on fd 5 or 6.
start() {
  local name=$1 ns=$2 round=$3; shift 3
  mkfifo "$W/$name.in"
  HOME="$W/$name/home" XDG_CONFIG_HOME= ip netns exec $ns mono $EXE "$name" "$W/$name/save-$round" "$@" \
    < "$W/$name.in" > "$W/$name-$round.log" 2>&1 5>&- 6>&- &
}

# got PEER ROUND FROM: every item FROM sent is found, equal, under PEER's save folder.
got() {
  local dir="$W/$1/save-$2" item found
  for item in "$W/$3/out"/*; do
    found=$(find "$dir" -name "$(basename "$item")" 2>/dev/null | head -1)
    [ -n "$found" ] && diff -r "$item" "$found" >/dev/null || return 1
  done
}

# round NAME SECONDS BOB_ARGS -- ALICE_ARGS: runs both peers until the check passes or time is up.
round() {
  local r=$1 secs=$2 bob=() alice=() ok=0; shift 2
  while [ "$1" != "--" ]; do bob+=("$1"); shift; done; shift; alice=("$@")
  echo "== round $r"
  start bob $NS_B $r "${bob[@]}" "$W/bob/out"/*; exec 5>"$W/bob.in"
  start alice $NS_A $r --connect bob "${alice[@]}" "$W/alice/out"/*; exec 6>"$W/alice.in"
  for ((i = 0; i < secs; i++)); do
    sleep 1
    if [ "$r" = wrong ]; then grep -q "passphrase refused" "$W/alice-$r.log" && grep -q "pairing cancelled" "$W/bob-$r.log" && ok=1 && break
    elif got alice $r bob && got bob $r alice; then sleep 2; ok=1; break; fi
  done
  exec 5>&- 6>&-
  for ((i = 0; i < 15; i++)); do sleep 1; [ -z "$(jobs -rp)" ] && break; done
  for p in $(jobs -rp); do kill $p; done; wait
  rm -f "$W/alice.in" "$W/bob.in"
  if [ "$r" = wrong ] && grep -q ": Connected" "$W/alice-$r.log" "$W/bob-$r.log"; then ok=0; fi
  grep -hv "^$" "$W/bob-$r.log" "$W/alice-$r.log" | sort -s -k1,1
  [ $ok = 1 ] && echo "== round $r: OK" || echo "== round $r: FAILED"
  [ $ok = 1 ]
}

status=0
round plain 90 -- || status=1
round passphrase 90 --passphrase 'open sesame' -- --passphrase 'open sesame' || status=1
round wrong 60 --passphrase 'open sesame' -- --passphrase 'wrong guess' || status=1
exit $status
