#!/usr/bin/env python3
"""Stands in for the PRIVERIO ML detector (the YOLO infrastructure detector in its docker container).

It watches the detector's input folder (PRIVERIO_InputDir) and, for each JPEG put there, writes
<output folder>/<image name>.txt in the labels format PRIVERIO_Results reads, one detection a line:
    class centre_x centre_y width height confidence      (centre and size as ratios of the frame)
then removes the image from the input folder.

Instead of a neural network it decodes the image's luminance at 1/8 scale (the DC terms of a
baseline JPEG) and reports every dark patch, darker than the image's mean by more than two
standard deviations, as an item: tall and thin patches as undamaged utility poles (class 0), others
as undamaged substations (class 3). Python 3 standard library only.

    python3 stubs/detector.py --input priverio/input --output priverio/output
"""
import argparse
import os
import sys
import time


def segments(data):
    """Yields (marker, payload) of the JPEG's header segments and ('SCAN', entropy bytes)."""
    pos = 2
    while pos < len(data):
        while data[pos] == 0xFF and data[pos + 1] == 0xFF:
            pos += 1
        marker = data[pos + 1]
        if marker == 0xD9:
            return
        length = (data[pos + 2] << 8) | data[pos + 3]
        yield marker, data[pos + 4:pos + 2 + length]
        pos += 2 + length
        if marker == 0xDA:
            end = pos
            while not (data[end] == 0xFF and data[end + 1] not in (0x00,) and not 0xD0 <= data[end + 1] <= 0xD7):
                end += 1
            yield 'SCAN', data[pos:end]
            pos = end


def huffman_table(payload):
    counts, symbols, table, code, k = payload[1:17], payload[17:], {}, 0, 0
    for length in range(1, 17):
        for _ in range(counts[length - 1]):
            table[format(code, '0%db' % length)] = symbols[k]
            code += 1
            k += 1
        code <<= 1
    return table, 17 + k


def luminance_blocks(data):
    """The mean luminance of each 8x8 block of the first component: (rows, width, height)."""
    if data[:2] != b'\xff\xd8':
        raise ValueError('not a JPEG')
    qt, ht, restart, frame, rows = {}, {}, 0, None, None
    for marker, payload in segments(data):
        if marker == 'SCAN':
            rows = decode_scan(payload, frame, scan, qt, ht, restart)
        elif marker == 0xDB:
            i = 0
            while i < len(payload):
                wide = payload[i] >> 4
                qt[payload[i] & 15] = (payload[i + 1] << 8 | payload[i + 2]) if wide else payload[i + 1]
                i += 1 + 64 * (2 if wide else 1)
        elif marker == 0xC4:
            i = 0
            while i < len(payload):
                table, used = huffman_table(payload[i:])
                ht[(payload[i] >> 4, payload[i] & 15)] = table
                i += used
        elif marker == 0xDD:
            restart = payload[0] << 8 | payload[1]
        elif marker in (0xC0, 0xC1):
            height, width = payload[1] << 8 | payload[2], payload[3] << 8 | payload[4]
            comps = [(payload[6 + 3 * c], payload[7 + 3 * c] >> 4, payload[7 + 3 * c] & 15, payload[8 + 3 * c])
                     for c in range(payload[5])]
            frame = (width, height, comps)
        elif 0xC2 <= marker <= 0xCF and marker not in (0xC4, 0xC8, 0xCC):
            raise ValueError('only baseline JPEGs are read')
        elif marker == 0xDA:
            scan = [(payload[1 + 2 * c], payload[2 + 2 * c] >> 4, payload[2 + 2 * c] & 15) for c in range(payload[0])]
    return rows, frame[0], frame[1]


def decode_scan(entropy, frame, scan, qt, ht, restart):
    width, height, comps = frame
    hmax, vmax = max(c[1] for c in comps), max(c[2] for c in comps)
    first = comps[0]
    single = len(scan) == 1
    if single:
        units = [(first, 1, 1)]
        mcus_x, mcus_y = -(-width * first[1] // (8 * hmax)), -(-height * first[2] // (8 * vmax))
    else:
        units = [(next(c for c in comps if c[0] == s[0]), None, None) for s in scan]
        mcus_x, mcus_y = -(-width // (8 * hmax)), -(-height // (8 * vmax))
    tables = {s[0]: (ht[(0, s[1])], ht[(1, s[2])]) for s in scan}
    blocks_x, blocks_y = -(-width // (8 * hmax)) * first[1], -(-height // (8 * vmax)) * first[2]
    rows = [[0.0] * blocks_x for _ in range(blocks_y)]

    # restart markers split the data into intervals that each start afresh
    parts, start = [], 0
    for i in range(len(entropy) - 1):
        if entropy[i] == 0xFF and 0xD0 <= entropy[i + 1] <= 0xD7:
            parts.append(entropy[start:i])
            start = i + 2
    parts.append(entropy[start:])
    per_part = restart or mcus_x * mcus_y

    mcu = 0
    for part in parts:
        bits = ''.join(format(b, '08b') for b in part.replace(b'\xff\x00', b'\xff'))
        pos, pred = 0, {c[0]: 0 for c in comps}

        def decode(table):
            nonlocal pos
            for length in range(1, 17):
                symbol = table.get(bits[pos:pos + length])
                if symbol is not None:
                    pos += length
                    return symbol
            raise ValueError('bad Huffman code')

        def receive(size):
            nonlocal pos
            if size == 0:
                return 0
            value = int(bits[pos:pos + size], 2)
            pos += size
            return value if value >= 1 << (size - 1) else value - (1 << size) + 1

        for _ in range(per_part):
            if mcu >= mcus_x * mcus_y:
                break
            my, mx = divmod(mcu, mcus_x)
            for comp, _h, _v in units:
                h, v = (1, 1) if single else (comp[1], comp[2])
                dc_table, ac_table = tables[comp[0]]
                for by in range(v):
                    for bx in range(h):
                        pred[comp[0]] += receive(decode(dc_table))
                        k = 1
                        while k < 64:
                            rs = decode(ac_table)
                            if rs & 15 == 0:
                                if rs >> 4 != 15:
                                    break
                                k += 16
                                continue
                            k += (rs >> 4) + 1
                            receive(rs & 15)
                        if comp is first:
                            y, x = my * v + by, mx * h + bx
                            if y < blocks_y and x < blocks_x:
                                rows[y][x] = pred[comp[0]] * qt[comp[3]] / 8.0 + 128.0
            mcu += 1
    return rows


def detect(rows, width, height):
    """Dark patches as (class, cx, cy, w, h, confidence), sizes as ratios of the frame."""
    rows = [r[:-(-width // 8)] for r in rows[:-(-height // 8)]]
    values = [v for r in rows for v in r]
    mean = sum(values) / len(values)
    std = (sum((v - mean) ** 2 for v in values) / len(values)) ** 0.5
    if std == 0:
        return []
    dark = {(y, x) for y, r in enumerate(rows) for x, v in enumerate(r) if v < mean - 2 * std}
    items = []
    while dark:
        todo, patch = [dark.pop()], []
        while todo:
            y, x = todo.pop()
            patch.append((y, x))
            for n in ((y + 1, x), (y - 1, x), (y, x + 1), (y, x - 1)):
                if n in dark:
                    dark.remove(n)
                    todo.append(n)
        if len(patch) < 2:
            continue
        ys, xs = [p[0] for p in patch], [p[1] for p in patch]
        x0, x1, y0, y1 = min(xs) * 8, min(width, (max(xs) + 1) * 8), min(ys) * 8, min(height, (max(ys) + 1) * 8)
        contrast = mean - sum(rows[y][x] for y, x in patch) / len(patch)
        klass = 0 if (y1 - y0) >= 2 * (x1 - x0) else 3
        items.append((klass, (x0 + x1) / 2 / width, (y0 + y1) / 2 / height, (x1 - x0) / width,
                      (y1 - y0) / height, min(0.99, contrast / (4 * std))))
    return sorted(items, key=lambda i: (i[2], i[1]))


def process(image, output):
    name = os.path.splitext(os.path.basename(image))[0]
    with open(image, 'rb') as f:
        rows, width, height = luminance_blocks(f.read())
    items = detect(rows, width, height)
    labels = os.path.join(output, name + '.txt')
    with open(labels + '.tmp', 'w') as f:
        for item in items:
            f.write('%d %.6f %.6f %.6f %.6f %.3f\n' % item)
    os.replace(labels + '.tmp', labels)
    print('%s: %d items -> %s' % (image, len(items), labels), flush=True)


def main():
    parser = argparse.ArgumentParser(description='PRIVERIO detector stand-in')
    parser.add_argument('--input', default='priverio/input', help='folder the images arrive in (PRIVERIO_InputDir)')
    parser.add_argument('--output', default='priverio/output', help='folder the labels go to (PRIVERIO_OutputDir)')
    args = parser.parse_args()
    os.makedirs(args.input, exist_ok=True)
    os.makedirs(args.output, exist_ok=True)
    print('detector watching %s, labels to %s' % (args.input, args.output), flush=True)
    while True:
        for entry in sorted(os.listdir(args.input)):
            path = os.path.join(args.input, entry)
            if not entry.lower().endswith(('.jpg', '.jpeg')):
                continue
            time.sleep(0.5)  # let the copy finish
            try:
                process(path, args.output)
            except (OSError, ValueError, IndexError, KeyError) as e:
                print('%s: not read (%s)' % (path, e), file=sys.stderr, flush=True)
            os.remove(path)
        time.sleep(1)


if __name__ == '__main__':
    main()
