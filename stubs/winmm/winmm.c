/*
 * Stand-in for winmm.dll's MIDI devices, so that WinMM.Midi.TMidi runs under Mono on Linux.
 * It is not winmm: it exports only the calls TMidi makes, with the argument types of TMidi's
 * DllImports. Two MIDI In and two MIDI Out devices; their far end is plain files in the
 * folder named by WINMM_STUB_DIR (the current folder when unset): MIDI Out device N appends
 * what it sends to midi-out-N, MIDI In device N reads what is appended to midi-in-N.
 * Notifications go to the window given at open through Mono's XplatUI.PostMessage.
 * Build: gcc -shared -fPIC -o stubs/winmm/libwinmm.so stubs/winmm/winmm.c -lpthread
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define DEVS 2
#define MMSYSERR_BADDEVICEID 2
#define MMSYSERR_ALLOCATED 4
#define MMSYSERR_INVALHANDLE 5
#define MIDIERR_UNPREPARED 64
#define MHDR_DONE 1
#define MHDR_PREPARED 2
#define MHDR_INQUEUE 4
#define MM_MIM_OPEN 0x3C1
#define MM_MIM_DATA 0x3C3
#define MM_MIM_LONGDATA 0x3C4
#define MM_MOM_DONE 0x3C9
#define OUT_BASE 100	/* out handles are OUT_BASE + id + 1, in handles id + 1 */

typedef struct midihdr
{
	unsigned char *data;
	int bufferLength;
	int bytesRecorded;
	intptr_t user;
	int flags;
	struct midihdr *next;
	intptr_t reserved;
	int offset;
	intptr_t reservedArray[8];
} MIDIHDR;

typedef struct
{
	short wMid, wPid;
	int vDriverVersion;
	char szPname[32];
	int dwSupport;
} MIDIINCAPS;

typedef struct
{
	short wMid, wPid;
	int vDriverVersion;
	char szPname[32];
	short wTechnology, wVoices, wNotes, wChannelMask;
	int dwSupport;
} MIDIOUTCAPS;

typedef struct
{
	int open, started;
	intptr_t hwnd;
	void *domain;
	char path[4096];
	long offset;
	unsigned char *pending;
	int npending;
	MIDIHDR *queue;
	pthread_t reader;
	pthread_mutex_t lock;
} PORT;

static PORT ins[DEVS] = { { .lock = PTHREAD_MUTEX_INITIALIZER }, { .lock = PTHREAD_MUTEX_INITIALIZER } };
static PORT outs[DEVS];

/* Looks up a function of Mono's embedding API, which the mono process exports. */
#define MONO(name) ((void *(*)())dlsym(RTLD_DEFAULT, name))

/* Posts a window message through Mono's XplatUI in the AppDomain that opened the port. The
 * caller, the reader thread or a thread inside a P/Invoke, enters the runtime as a native
 * callback does and leaves it again, or a collection can wait on it for ever. */
static void post(void *domain, intptr_t hwnd, int msg, intptr_t wParam, intptr_t lParam)
{
	void *gc;
	void *orig = MONO("mono_threads_attach_coop")(domain, &gc);
	void *image = MONO("mono_image_loaded")("System.Windows.Forms");
	void *xplatui = MONO("mono_class_from_name")(image, "System.Windows.Forms", "XplatUI");
	void *args[] = { &hwnd, &msg, &wParam, &lParam };
	MONO("mono_runtime_invoke")(MONO("mono_class_get_method_from_name")(xplatui, "PostMessage", 4), NULL, args, NULL);
	MONO("mono_threads_detach_coop")(orig, &gc);
}

static void path_of(char *path, const char *name, int id)
{
	const char *dir = getenv("WINMM_STUB_DIR");
	snprintf(path, 4096, "%s/%s-%d", dir ? dir : ".", name, id + 1);
}

/* Data bytes that follow a status byte. */
static int data_len(int stat)
{
	if (stat >= 0xF8) return 0;
	if (stat >= 0xC0 && stat <= 0xDF) return 1;
	return 2;
}

static PORT *port_of(PORT *ports, int handle, int base)
{
	int id = handle - base - 1;
	if (id < 0 || id >= DEVS || !ports[id].open) return NULL;
	return &ports[id];
}

/* Hands the oldest queued buffer back to the window, filled with len bytes of data. */
static void give_back(PORT *p, int handle, const unsigned char *data, int len)
{
	MIDIHDR *h = p->queue;
	if (!h) return;
	p->queue = h->next;
	if (len > h->bufferLength) len = h->bufferLength;
	memcpy(h->data, data, len);
	h->bytesRecorded = len;
	h->flags = (h->flags & ~MHDR_INQUEUE) | MHDR_DONE;
	post(p->domain, p->hwnd, MM_MIM_LONGDATA, handle, (intptr_t)h);
}

/* Posts the whole messages in the pending bytes and keeps the rest for the next read. */
static void deliver(PORT *p, int handle)
{
	int pos = 0;
	while (pos < p->npending)
	{
		unsigned char *b = p->pending + pos;
		int left = p->npending - pos, len;
		if (b[0] == 0xF0)
		{
			unsigned char *end = memchr(b, 0xF7, left);
			if (!end) break;
			len = end - b + 1;
			give_back(p, handle, b, len);
		}
		else if (b[0] < 0x80) len = 1;
		else
		{
			len = 1 + data_len(b[0]);
			if (len > left) break;
			post(p->domain, p->hwnd, MM_MIM_DATA, handle, b[0] | (len > 1 ? b[1] << 8 : 0) | (len > 2 ? b[2] << 16 : 0));
		}
		pos += len;
	}
	p->npending -= pos;
	memmove(p->pending, p->pending + pos, p->npending);
}

/* Polls midi-in-N while the port is open; reads only while it is started. */
static void *read_in(void *arg)
{
	PORT *p = arg;
	int handle = p - ins + 1;
	unsigned char chunk[4096];
	while (p->open)
	{
		pthread_mutex_lock(&p->lock);
		FILE *f = p->started ? fopen(p->path, "rb") : NULL;
		if (f)
		{
			fseek(f, p->offset, SEEK_SET);
			size_t n;
			while ((n = fread(chunk, 1, sizeof chunk, f)) > 0)
			{
				p->pending = realloc(p->pending, p->npending + n);
				memcpy(p->pending + p->npending, chunk, n);
				p->npending += n;
				p->offset += n;
			}
			fclose(f);
			deliver(p, handle);
		}
		pthread_mutex_unlock(&p->lock);
		usleep(2000);
	}
	return NULL;
}

int midiInGetNumDevs(void) { return DEVS; }
int midiOutGetNumDevs(void) { return DEVS; }

int midiInGetDevCaps(int id, MIDIINCAPS *caps, int size)
{
	if (id < 0 || id >= DEVS) return MMSYSERR_BADDEVICEID;
	memset(caps, 0, size);
	snprintf(caps->szPname, sizeof caps->szPname, "Stub MIDI In %d", id + 1);
	return 0;
}

int midiOutGetDevCaps(int id, MIDIOUTCAPS *caps, int size)
{
	if (id < 0 || id >= DEVS) return MMSYSERR_BADDEVICEID;
	memset(caps, 0, size);
	snprintf(caps->szPname, sizeof caps->szPname, "Stub MIDI Out %d", id + 1);
	caps->wVoices = caps->wNotes = caps->wChannelMask = -1;
	return 0;
}

int midiInOpen(int *handle, int id, intptr_t hwnd, int instance, int flags)
{
	if (id < 0 || id >= DEVS) return MMSYSERR_BADDEVICEID;
	PORT *p = &ins[id];
	if (p->open) return MMSYSERR_ALLOCATED;
	struct stat st;
	path_of(p->path, "midi-in", id);
	p->offset = stat(p->path, &st) == 0 ? st.st_size : 0;
	p->npending = 0;
	p->queue = NULL;
	p->started = 0;
	p->hwnd = hwnd;
	p->domain = MONO("mono_domain_get")();
	p->open = 1;
	pthread_create(&p->reader, NULL, read_in, p);
	*handle = id + 1;
	post(p->domain, hwnd, MM_MIM_OPEN, *handle, 0);
	return 0;
}

static int set_started(int handle, int started)
{
	PORT *p = port_of(ins, handle, 0);
	if (!p) return MMSYSERR_INVALHANDLE;
	pthread_mutex_lock(&p->lock);
	p->started = started;
	pthread_mutex_unlock(&p->lock);
	return 0;
}

int midiInStart(int handle) { return set_started(handle, 1); }
int midiInStop(int handle) { return set_started(handle, 0); }

int midiInReset(int handle)
{
	PORT *p = port_of(ins, handle, 0);
	if (!p) return MMSYSERR_INVALHANDLE;
	pthread_mutex_lock(&p->lock);
	p->started = 0;
	while (p->queue) give_back(p, handle, (const unsigned char *)"", 0);
	pthread_mutex_unlock(&p->lock);
	return 0;
}

int midiInClose(int handle)
{
	PORT *p = port_of(ins, handle, 0);
	if (!p) return MMSYSERR_INVALHANDLE;
	p->open = 0;
	pthread_join(p->reader, NULL);
	return 0;
}

static int prepare(PORT *p, MIDIHDR *h, int prepared)
{
	if (!p) return MMSYSERR_INVALHANDLE;
	h->flags = prepared ? h->flags | MHDR_PREPARED : h->flags & ~MHDR_PREPARED;
	return 0;
}

int midiInPrepareHeader(int handle, MIDIHDR *h, int size) { return prepare(port_of(ins, handle, 0), h, 1); }
int midiInUnprepareHeader(int handle, MIDIHDR *h, int size) { return prepare(port_of(ins, handle, 0), h, 0); }
int midiOutPrepareHeader(int handle, MIDIHDR *h, int size) { return prepare(port_of(outs, handle, OUT_BASE), h, 1); }
int midiOutUnprepareHeader(int handle, MIDIHDR *h, int size) { return prepare(port_of(outs, handle, OUT_BASE), h, 0); }

int midiInAddBuffer(int handle, MIDIHDR *h, int size)
{
	PORT *p = port_of(ins, handle, 0);
	if (!p) return MMSYSERR_INVALHANDLE;
	if (!(h->flags & MHDR_PREPARED)) return MIDIERR_UNPREPARED;
	pthread_mutex_lock(&p->lock);
	MIDIHDR **tail = &p->queue;
	while (*tail) tail = &(*tail)->next;
	h->next = NULL;
	h->flags = (h->flags & ~MHDR_DONE) | MHDR_INQUEUE;
	*tail = h;
	pthread_mutex_unlock(&p->lock);
	return 0;
}

int midiOutOpen(int *handle, int id, intptr_t hwnd, int instance, int flags)
{
	if (id < 0 || id >= DEVS) return MMSYSERR_BADDEVICEID;
	PORT *p = &outs[id];
	if (p->open) return MMSYSERR_ALLOCATED;
	path_of(p->path, "midi-out", id);
	p->hwnd = hwnd;
	p->domain = MONO("mono_domain_get")();
	p->open = 1;
	*handle = OUT_BASE + id + 1;
	return 0;
}

int midiOutClose(int handle)
{
	PORT *p = port_of(outs, handle, OUT_BASE);
	if (!p) return MMSYSERR_INVALHANDLE;
	p->open = 0;
	return 0;
}

int midiOutReset(int handle)
{
	return port_of(outs, handle, OUT_BASE) ? 0 : MMSYSERR_INVALHANDLE;
}

static void write_out(PORT *p, const void *data, int len)
{
	FILE *f = fopen(p->path, "ab");
	if (!f) return;
	fwrite(data, 1, len, f);
	fclose(f);
}

int midiOutShortMsg(int handle, int message)
{
	PORT *p = port_of(outs, handle, OUT_BASE);
	if (!p) return MMSYSERR_INVALHANDLE;
	unsigned char b[3] = { message & 0xFF, message >> 8 & 0xFF, message >> 16 & 0xFF };
	write_out(p, b, 1 + data_len(b[0]));
	return 0;
}

int midiOutLongMsg(int handle, MIDIHDR *h, int size)
{
	PORT *p = port_of(outs, handle, OUT_BASE);
	if (!p) return MMSYSERR_INVALHANDLE;
	if (!(h->flags & MHDR_PREPARED)) return MIDIERR_UNPREPARED;
	write_out(p, h->data, h->bufferLength);
	h->flags |= MHDR_DONE;
	post(p->domain, p->hwnd, MM_MOM_DONE, handle, (intptr_t)h);
	return 0;
}
