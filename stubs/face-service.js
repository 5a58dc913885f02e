// Stands in for the Face service's detect call, with face-api. Arguments: port, CALLS_PER_SECOND (10).
const http = require('http');
const jpeg = require('jpeg-js');
const faceapi = require('@vladmandic/face-api/dist/face-api.node-wasm.js');
const [port, limit = 10] = process.argv.slice(2);
const names = { happy: 'happiness', sad: 'sadness', angry: 'anger', fearful: 'fear', disgusted: 'disgust', surprised: 'surprise' };
const model = `${__dirname}/node_modules/@vladmandic/face-api/model`;
const ready = faceapi.tf.setBackend('wasm').then(() => Promise.all([
    faceapi.nets.tinyFaceDetector.loadFromDisk(model), faceapi.nets.faceExpressionNet.loadFromDisk(model)]));
let calls = [];

http.createServer(async (req, res) => {
    calls = calls.filter(t => Date.now() - t < 1000);
    if (!req.headers['ocp-apim-subscription-key']) return res.writeHead(401).end();
    if (calls.length >= limit) return res.writeHead(429).end();
    calls.push(Date.now());
    let image;
    try { image = jpeg.decode(Buffer.concat(await req.toArray()), { formatAsRGBA: false }); } catch { return res.writeHead(400).end(); }
    await ready;
    const tensor = faceapi.tf.tensor3d(image.data, [image.height, image.width, 3], 'int32');
    const faces = await faceapi.detectAllFaces(tensor, new faceapi.TinyFaceDetectorOptions()).withFaceExpressions();
    tensor.dispose();
    res.end(JSON.stringify(faces.map(f => req.url.includes('emotion')
        ? { faceAttributes: { emotion: Object.fromEntries(Object.entries(f.expressions).map(([k, v]) => [names[k] ?? k, v])) } } : {})));
}).listen(port, '127.0.0.1', () => console.log(`Listening on ${port}`));
