/*
 * Stand-in for the native DalnoVanUsbCam camera driver and its cameras; it is not the real
 * driver. It simulates a USB bus of cameras read from DALNOVANUSBCAM_DEVICES (a comma-separated
 * list of vendorId:productId:serial in decimal), their frames, source formats, configs and
 * callbacks, the driver's log and its last-error state, so that the FendaFen wrapper runs on a
 * machine without cameras. Built with gcc into libDalnoVanUsbCam.so beside the program.
 */
#include <errno.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

typedef unsigned char retval_t;
typedef struct { int32_t width, height, color_format, modifier; } format_t;
typedef struct { format_t format; unsigned char *buffer; int32_t pitch; uint32_t frame_counter; } image_t;
/* kind: 0 made by NewImage (owns its buffer), 1 made by SetImage, 2 locked from a camera */
typedef struct { image_t image; int kind; } owned_image_t;
typedef void (*static_callback_t)(int type, void *params);
typedef void (*device_callback_t)(int type, void *user_data, void *params);

enum { MAX_CAMERAS = 64, RING = 4, CONFIGS = 10, TRIGGER_TIMEOUT_MS = 100 };
enum { ARRIVAL = 1, REMOVECOMPLETE = 2 };
enum { SOURCE_FORMAT_CHANGED = 2, SOURCE_FORMAT_LIST_CHANGED = 5, TARGET_FORMAT_LIST_CHANGED = 6 };

typedef struct {
	unsigned vendor, product, serial;
	int present, active, listed, open, started, locked;
	format_t format, config[CONFIGS];
	int has_config[CONFIGS];
	uint32_t counter, ring[RING];
	int ring_start, ring_count;
	owned_image_t image;
	device_callback_t callback;
	void *user_data;
} camera_t;

static const format_t g_factory = { 640, 480, 4 /* GRAY_8 */, 0 /* STANDARD */ };
static camera_t g_cameras[MAX_CAMERAS];
static int g_camera_count, g_initialized, g_bayer_hq;
static FILE *g_log;
static struct timespec g_timer;
static char g_call[256], g_error[520];
static unsigned g_trigger_timeout, g_trigger_stall;
static static_callback_t g_static_callback;

static camera_t *find(unsigned vendor, unsigned product, unsigned serial)
{
	int i;
	for (i = 0; i < g_camera_count; i++)
		if (g_cameras[i].vendor == vendor && g_cameras[i].product == product && g_cameras[i].serial == serial)
			return &g_cameras[i];
	return NULL;
}

/* Reads the bus; a camera seen for the first time starts active. */
static void scan_bus(void)
{
	const char *devices = getenv("DALNOVANUSBCAM_DEVICES");
	unsigned vendor, product, serial;
	camera_t *camera;
	int i;
	for (i = 0; i < g_camera_count; i++)
		g_cameras[i].present = 0;
	for (; devices && *devices; devices = strchr(devices, ',') ? strchr(devices, ',') + 1 : NULL) {
		if (sscanf(devices, "%u:%u:%u", &vendor, &product, &serial) != 3)
			continue;
		camera = find(vendor, product, serial);
		if (!camera && g_camera_count < MAX_CAMERAS) {
			camera = &g_cameras[g_camera_count++];
			camera->vendor = vendor;
			camera->product = product;
			camera->serial = serial;
			camera->active = 1;
			camera->image.kind = 2;
		}
		if (camera)
			camera->present = 1;
	}
}

/* The key list is the active cameras on the bus; changes go to the static callback. */
static void update_key_list(void)
{
	int i, listed, change;
	for (i = 0; i < g_camera_count; i++) {
		listed = g_cameras[i].present && g_cameras[i].active;
		if (listed == g_cameras[i].listed)
			continue;
		g_cameras[i].listed = listed;
		change = listed ? ARRIVAL : REMOVECOMPLETE;
		if (g_static_callback)
			g_static_callback(1, &change);
	}
}

static unsigned long elapsed_ms(void)
{
	struct timespec now;
	clock_gettime(CLOCK_MONOTONIC, &now);
	return (unsigned long)((now.tv_sec - g_timer.tv_sec) * 1000 + (now.tv_nsec - g_timer.tv_nsec) / 1000000);
}

/* Every call starts here: first use reads the bus and starts the timer. */
static void begin(const char *format, ...)
{
	va_list args;
	if (!g_initialized) {
		g_initialized = 1;
		clock_gettime(CLOCK_MONOTONIC, &g_timer);
		scan_bus();
		update_key_list();
	}
	va_start(args, format);
	vsnprintf(g_call, sizeof g_call, format, args);
	va_end(args);
}

/* One log line a call: milliseconds since the timer started, the call, its result. */
static void log_result(const char *format, ...)
{
	va_list args;
	if (!g_log)
		return;
	fprintf(g_log, "%lu %s = ", elapsed_ms(), g_call);
	va_start(args, format);
	vfprintf(g_log, format, args);
	va_end(args);
	fputc('\n', g_log);
	fflush(g_log);
}

static retval_t done(void)
{
	log_result("1");
	return 1;
}

static retval_t fail(const char *format, ...)
{
	char reason[256];
	va_list args;
	va_start(args, format);
	vsnprintf(reason, sizeof reason, format, args);
	va_end(args);
	snprintf(g_error, sizeof g_error, "%s: %s", g_call, reason);
	g_trigger_timeout = g_trigger_stall = 0;
	log_result("0 (%s)", reason);
	return 0;
}

static int bytes_per_pixel(int color_format)
{
	switch (color_format) {
	case 0: return 4;  /* ARGB_4X8 */
	case 1: return 3;  /* BGR_3X8 */
	case 15: return 6; /* BGR_3X16 */
	}
	if (color_format >= 4 && color_format <= 8)
		return 1;  /* GRAY_8 and the 8-bit Bayer formats */
	return color_format >= 0 && color_format <= 19 ? 2 : 0;
}

static unsigned serial_of(camera_t *camera)
{
	return camera ? camera->serial : 0;
}

#define CHECK_OPEN(camera) if (!(camera) || !(camera)->open) return fail("the device is not open")

static void device_callback(camera_t *camera, int type, void *params)
{
	if (camera->callback)
		camera->callback(type, camera->user_data, params);
}

static void set_source_format(camera_t *camera, format_t format)
{
	if (!memcmp(&camera->format, &format, sizeof format))
		return;
	camera->format = format;
	device_callback(camera, SOURCE_FORMAT_CHANGED, NULL);
	device_callback(camera, TARGET_FORMAT_LIST_CHANGED, NULL);
}

/* Last error */

const char *DalnoVanUsbCamGetLastError(void)
{
	begin("DalnoVanUsbCamGetLastError()");
	log_result("\"%s\"", g_error);
	return g_error;
}

unsigned DalnoVanUsbCamLastErrorWasTriggerTimeout(void)
{
	begin("DalnoVanUsbCamLastErrorWasTriggerTimeout()");
	log_result("%u", g_trigger_timeout);
	return g_trigger_timeout;
}

unsigned DalnoVanUsbCamLastErrorWasTriggerStall(void)
{
	begin("DalnoVanUsbCamLastErrorWasTriggerStall()");
	log_result("%u", g_trigger_stall);
	return g_trigger_stall;
}

/* Logging and timer */

retval_t DalnoVanUsbCamEnableLogging(void)
{
	begin("DalnoVanUsbCamEnableLogging()");
	if (g_log && g_log != stderr)
		fclose(g_log);
	g_log = stderr;
	return done();
}

retval_t DalnoVanUsbCamEnableLoggingEx(const char *file_name)
{
	FILE *log;
	begin("DalnoVanUsbCamEnableLoggingEx(\"%s\")", file_name);
	log = fopen(file_name, "a");
	if (!log)
		return fail("cannot open the log file: %s", strerror(errno));
	if (g_log && g_log != stderr)
		fclose(g_log);
	g_log = log;
	return done();
}

retval_t DalnoVanUsbCamRestartTimer(void)
{
	begin("DalnoVanUsbCamRestartTimer()");
	clock_gettime(CLOCK_MONOTONIC, &g_timer);
	return done();
}

/* Device key list and activation */

retval_t DalnoVanUsbCamUpdateDeviceKeyList(void)
{
	begin("DalnoVanUsbCamUpdateDeviceKeyList()");
	scan_bus();
	update_key_list();
	return done();
}

retval_t DalnoVanUsbCamGetDeviceKeyListSize(uint32_t *size)
{
	int i;
	begin("DalnoVanUsbCamGetDeviceKeyListSize()");
	for (*size = 0, i = 0; i < g_camera_count; i++)
		*size += g_cameras[i].listed;
	return done();
}

retval_t DalnoVanUsbCamGetDeviceKeyListEntry(uint32_t index, uint16_t *vendor, uint16_t *product, uint32_t *serial)
{
	uint32_t position = 0;
	int i;
	begin("DalnoVanUsbCamGetDeviceKeyListEntry(%u)", index);
	for (i = 0; i < g_camera_count; i++) {
		if (!g_cameras[i].listed || position++ != index)
			continue;
		*vendor = (uint16_t)g_cameras[i].vendor;
		*product = (uint16_t)g_cameras[i].product;
		*serial = g_cameras[i].serial;
		return done();
	}
	return fail("index %u is past the end of the device key list", index);
}

static retval_t set_active(unsigned vendor, unsigned product, unsigned serial, int active)
{
	camera_t *camera = find(vendor, product, serial);
	if (!camera || !camera->present)
		return fail("camera %u:%u:%u is not on the bus", vendor, product, serial);
	camera->active = active;
	return done();
}

retval_t DalnoVanUsbCamActivateDevice(uint16_t vendor, uint16_t product, uint32_t serial)
{
	begin("DalnoVanUsbCamActivateDevice(%u, %u, %u)", vendor, product, serial);
	return set_active(vendor, product, serial, 1);
}

retval_t DalnoVanUsbCamDeactivateDevice(uint16_t vendor, uint16_t product, uint32_t serial)
{
	begin("DalnoVanUsbCamDeactivateDevice(%u, %u, %u)", vendor, product, serial);
	return set_active(vendor, product, serial, 0);
}

retval_t DalnoVanUsbCamActivateAllDevices(void)
{
	int i;
	begin("DalnoVanUsbCamActivateAllDevices()");
	for (i = 0; i < g_camera_count; i++)
		g_cameras[i].active = 1;
	return done();
}

retval_t DalnoVanUsbCamSetBayerHQ(uint32_t bayer_hq)
{
	begin("DalnoVanUsbCamSetBayerHQ(%u)", bayer_hq);
	g_bayer_hq = bayer_hq != 0;
	return done();
}

/* Images */

static retval_t make_image(image_t **image, format_t format, unsigned char *buffer, int32_t pitch, int kind)
{
	owned_image_t *made;
	int bytes = bytes_per_pixel(format.color_format);
	if (!bytes)
		return fail("unknown color format %d", format.color_format);
	if (pitch < format.width * bytes)
		return fail("pitch %d is less than width %d x %d bytes per pixel", pitch, format.width, bytes);
	made = calloc(1, sizeof *made);
	made->image.format = format;
	made->image.pitch = pitch;
	made->image.buffer = kind == 0 ? calloc((size_t)pitch * format.height + 1, 1) : buffer;
	made->kind = kind;
	*image = &made->image;
	return done();
}

retval_t DalnoVanUsbCamNewImage(image_t **image, format_t format)
{
	begin("DalnoVanUsbCamNewImage(%dx%d, %d, %d)", format.width, format.height, format.color_format, format.modifier);
	return make_image(image, format, NULL, format.width * bytes_per_pixel(format.color_format), 0);
}

retval_t DalnoVanUsbCamSetImage(image_t **image, format_t format, unsigned char *buffer, int32_t pitch)
{
	begin("DalnoVanUsbCamSetImage(%dx%d, %d, %d, %p, %d)", format.width, format.height, format.color_format, format.modifier, (void *)buffer, pitch);
	return make_image(image, format, buffer, pitch, 1);
}

retval_t DalnoVanUsbCamFreeImage(image_t *image)
{
	owned_image_t *owned = (owned_image_t *)image;
	begin("DalnoVanUsbCamFreeImage(%p)", (void *)image);
	if (!image || owned->kind == 2)
		return fail("the image was not made by DalnoVanUsbCamNewImage or DalnoVanUsbCamSetImage");
	if (owned->kind == 0)
		free(image->buffer);
	free(owned);
	return done();
}

/* Devices */

retval_t DalnoVanUsbCamOpenDevice(uint16_t vendor, uint16_t product, uint32_t serial, camera_t **device)
{
	camera_t *camera;
	begin("DalnoVanUsbCamOpenDevice(%u, %u, %u)", vendor, product, serial);
	camera = find(vendor, product, serial);
	if (!camera || !camera->listed)
		return fail("camera %u:%u:%u is not in the device key list", vendor, product, serial);
	if (!camera->active)
		return fail("camera %u:%u:%u is not active", vendor, product, serial);
	if (camera->open)
		return fail("camera %u:%u:%u is busy", vendor, product, serial);
	camera->open = 1;
	camera->started = camera->locked = camera->ring_count = 0;
	camera->counter = 0;
	camera->format = g_factory;
	*device = camera;
	return done();
}

retval_t DalnoVanUsbCamCloseDevice(camera_t *camera)
{
	begin("DalnoVanUsbCamCloseDevice(%u)", serial_of(camera));
	CHECK_OPEN(camera);
	camera->open = camera->started = camera->locked = 0;
	camera->callback = NULL;
	free(camera->image.image.buffer);
	camera->image.image.buffer = NULL;
	return done();
}

retval_t DalnoVanUsbCamStart(camera_t *camera)
{
	begin("DalnoVanUsbCamStart(%u)", serial_of(camera));
	CHECK_OPEN(camera);
	if (camera->started)
		return fail("the device is already started");
	camera->started = 1;
	camera->ring_count = 0;
	return done();
}

retval_t DalnoVanUsbCamStop(camera_t *camera)
{
	begin("DalnoVanUsbCamStop(%u)", serial_of(camera));
	CHECK_OPEN(camera);
	if (!camera->started)
		return fail("the device is not started");
	camera->started = 0;
	return done();
}

/* Exposes one frame into the ring buffer; when it is full the oldest frame is dropped. */
retval_t DalnoVanUsbCamSoftTrigger(camera_t *camera)
{
	begin("DalnoVanUsbCamSoftTrigger(%u)", serial_of(camera));
	CHECK_OPEN(camera);
	if (!camera->started)
		return fail("the device is not started");
	if (camera->ring_count == RING) {
		camera->ring_start = (camera->ring_start + 1) % RING;
		camera->ring_count--;
	}
	camera->ring[(camera->ring_start + camera->ring_count++) % RING] = camera->counter++;
	return done();
}

retval_t DalnoVanUsbCamResetFrameCounter(camera_t *camera)
{
	begin("DalnoVanUsbCamResetFrameCounter(%u)", serial_of(camera));
	CHECK_OPEN(camera);
	camera->counter = 0;
	return done();
}

/* Hands out the oldest frame in the current source format, its pixels (x + y + counter) & 0xff
 * scaled to the format's bit depth. */
retval_t DalnoVanUsbCamLockNextImage(camera_t *camera, image_t **image)
{
	struct timespec millisecond = { 0, 1000000 };
	image_t *frame;
	int waited, x, y, shift;
	begin("DalnoVanUsbCamLockNextImage(%u)", serial_of(camera));
	CHECK_OPEN(camera);
	if (!camera->started)
		return fail("the device is not started");
	if (camera->locked)
		return fail("an image is still locked");
	for (waited = 0; !camera->ring_count && waited < TRIGGER_TIMEOUT_MS; waited++)
		nanosleep(&millisecond, NULL);
	if (!camera->ring_count) {
		fail("no frame within the trigger timeout of %d ms", TRIGGER_TIMEOUT_MS);
		g_trigger_timeout = 1;
		return 0;
	}
	frame = &camera->image.image;
	frame->format = camera->format;
	frame->pitch = camera->format.width * bytes_per_pixel(camera->format.color_format);
	frame->frame_counter = camera->ring[camera->ring_start];
	frame->buffer = realloc(frame->buffer, (size_t)frame->pitch * camera->format.height);
	camera->ring_start = (camera->ring_start + 1) % RING;
	camera->ring_count--;
	shift = camera->format.color_format >= 14 ? 8 : camera->format.color_format >= 9 ? 2 : 0;
	for (y = 0; y < frame->format.height; y++)
		for (x = 0; x < frame->format.width; x++) {
			unsigned value = ((unsigned)x + y + frame->frame_counter) & 0xff;
			if (shift)
				((uint16_t *)(frame->buffer + (size_t)y * frame->pitch))[x] = (uint16_t)(value << shift);
			else
				frame->buffer[(size_t)y * frame->pitch + x] = (unsigned char)value;
		}
	camera->locked = 1;
	*image = frame;
	return done();
}

retval_t DalnoVanUsbCamUnlockNextImage(camera_t *camera, image_t **image)
{
	begin("DalnoVanUsbCamUnlockNextImage(%u)", serial_of(camera));
	CHECK_OPEN(camera);
	if (!camera->locked || !image || *image != &camera->image.image)
		return fail("the image is not locked on this device");
	camera->locked = 0;
	*image = NULL;
	return done();
}

/* Source format and configs */

retval_t DalnoVanUsbCamSetSourceFormat(camera_t *camera, format_t format)
{
	int color = format.color_format;
	begin("DalnoVanUsbCamSetSourceFormat(%u, %dx%d, %d, %d)", serial_of(camera), format.width, format.height, color, format.modifier);
	CHECK_OPEN(camera);
	if (camera->started)
		return fail("the device is started");
	if (format.width < 1 || format.width > 640 || format.height < 1 || format.height > 480 || color < 4 || color > 19 || color == 15)
		return fail("source format %dx%d, color format %d is not supported", format.width, format.height, color);
	set_source_format(camera, format);
	return done();
}

retval_t DalnoVanUsbCamSetSourceFormatIndex(camera_t *camera, uint32_t index)
{
	begin("DalnoVanUsbCamSetSourceFormatIndex(%u, %u)", serial_of(camera), index);
	CHECK_OPEN(camera);
	if (index != 0)
		return fail("source format index %u is out of range: the list holds the current format alone", index);
	return done();
}

retval_t DalnoVanUsbCamUpdateSourceFormatList(camera_t *camera)
{
	begin("DalnoVanUsbCamUpdateSourceFormatList(%u)", serial_of(camera));
	CHECK_OPEN(camera);
	device_callback(camera, SOURCE_FORMAT_LIST_CHANGED, NULL);
	return done();
}

retval_t DalnoVanUsbCamSaveConfig(camera_t *camera, uint32_t id)
{
	begin("DalnoVanUsbCamSaveConfig(%u, %u)", serial_of(camera), id);
	CHECK_OPEN(camera);
	if (id == 0)
		return fail("config 0 holds the factory defaults and cannot be saved");
	if (id >= CONFIGS)
		return fail("config %u does not exist", id);
	camera->config[id] = camera->format;
	camera->has_config[id] = 1;
	return done();
}

retval_t DalnoVanUsbCamLoadConfig(camera_t *camera, uint32_t id)
{
	begin("DalnoVanUsbCamLoadConfig(%u, %u)", serial_of(camera), id);
	CHECK_OPEN(camera);
	if (id >= CONFIGS || (id != 0 && !camera->has_config[id]))
		return fail("config %u does not exist", id);
	if (camera->started)
		return fail("the device is started");
	set_source_format(camera, id == 0 ? g_factory : camera->config[id]);
	return done();
}

retval_t DalnoVanUsbCamDeleteConfig(camera_t *camera, uint32_t id)
{
	begin("DalnoVanUsbCamDeleteConfig(%u, %u)", serial_of(camera), id);
	CHECK_OPEN(camera);
	if (id == 0)
		return fail("config 0 holds the factory defaults and cannot be deleted");
	if (id >= CONFIGS || !camera->has_config[id])
		return fail("config %u does not exist", id);
	camera->has_config[id] = 0;
	return done();
}

/* Callbacks */

retval_t DalnoVanUsbCamRegisterStaticCallback(static_callback_t callback)
{
	begin("DalnoVanUsbCamRegisterStaticCallback()");
	g_static_callback = callback;
	return done();
}

retval_t DalnoVanUsbCamUnregisterStaticCallback(void)
{
	begin("DalnoVanUsbCamUnregisterStaticCallback()");
	g_static_callback = NULL;
	return done();
}

retval_t DalnoVanUsbCamRegisterDeviceCallback(camera_t *camera, device_callback_t callback, void *user_data)
{
	begin("DalnoVanUsbCamRegisterDeviceCallback(%u)", serial_of(camera));
	CHECK_OPEN(camera);
	camera->callback = callback;
	camera->user_data = user_data;
	return done();
}

retval_t DalnoVanUsbCamUnregisterDeviceCallback(camera_t *camera)
{
	begin("DalnoVanUsbCamUnregisterDeviceCallback(%u)", serial_of(camera));
	CHECK_OPEN(camera);
	camera->callback = NULL;
	return done();
}

/* Stand-in only, called by tests: the hardware events nothing here can cause (a LUT change with
 * its sensor port, a property's value, list, info or attribs change with its PropId). */
retval_t DalnoVanUsbCamStubRaiseDeviceCallback(uint32_t serial, int type, int param)
{
	int i;
	begin("DalnoVanUsbCamStubRaiseDeviceCallback(%u, %d, %d)", serial, type, param);
	for (i = 0; i < g_camera_count; i++)
		if (g_cameras[i].open && g_cameras[i].serial == serial) {
			device_callback(&g_cameras[i], type, &param);
			return done();
		}
	return fail("no open camera has serial %u", serial);
}
