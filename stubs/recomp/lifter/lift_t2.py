# Stand-in for the recompiler's lifter, which is another program and not in this repository.
# Called by the launcher's Builder as: python lift_t2.py <armv7 slice> <out dir>
# It does not translate ARM code: it cuts the slice into chunks and writes, for each chunk, a
# small C function that returns a value computed from the chunk's bytes, then func_table.c with
# the table of them, so that the runtime stand-in links into a program that runs.
import os
import sys

CHUNK = 4096      # bytes of the slice behind one function
PER_FILE = 64     # functions in one lifted_NNN.c


def main(argv):
    if len(argv) != 3:
        print("usage: lift_t2.py <armv7 slice> <out dir>", file=sys.stderr)
        return 2
    try:
        with open(argv[1], "rb") as f:
            data = f.read()
    except OSError as e:
        print("cannot read %s: %s" % (argv[1], e), file=sys.stderr)
        return 1
    out = argv[2]
    os.makedirs(out, exist_ok=True)
    n = max(1, (len(data) + CHUNK - 1) // CHUNK)
    for first in range(0, n, PER_FILE):
        lines = ['#include "lifted.h"', ""]
        for i in range(first, min(n, first + PER_FILE)):
            chunk = data[i * CHUNK:(i + 1) * CHUNK]
            h = 2166136261
            for b in chunk:
                h = ((h ^ b) * 16777619) & 0xFFFFFFFF
            lines.append("unsigned func_%05d(void) { return 0x%08xu; }" % (i, h))
            print("lifted %d / %d" % (i + 1, n), flush=True)
        with open(os.path.join(out, "lifted_%03d.c" % (first // PER_FILE)), "w") as f:
            f.write("\n".join(lines) + "\n")
    with open(os.path.join(out, "lifted.h"), "w") as f:
        f.write("typedef unsigned (*xw_func)(void);\n")
        f.write("".join("unsigned func_%05d(void);\n" % i for i in range(n)))
    with open(os.path.join(out, "func_table.c"), "w") as f:
        f.write('#include "lifted.h"\n\n')
        f.write("const xw_func xw_func_table[] = {\n")
        f.write("".join("    func_%05d,\n" % i for i in range(n)))
        f.write("};\nconst int xw_func_count = %d;\n" % n)
    return 0


if __name__ == "__main__":
    sys.exit(main(sys.argv))
